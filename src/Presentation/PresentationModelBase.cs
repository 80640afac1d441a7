/*
 * Serializable base presentation model that stores a display mode and is read-only exactly when
 * that mode is View; subclasses can override both.
 */
using System;

namespace Extreme.SPFramework.Presentation
{
    [Serializable]
    public class PresentationModelBase
        : IPresentationModel
    {
        public virtual bool IsReadOnly
        {
            get
            {
                return this.DisplayMode == DisplayMode.View;
            }
        }

        private DisplayMode _displayMode;
        public virtual DisplayMode DisplayMode
        {
            get { return _displayMode; }
            set { _displayMode = value; }
        }
    }
}
