/*
 * Drop-down list that, when disabled with RenderAsStringIfDisabled on, writes only its selected
 * item's text instead of the select element.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Extreme.SPFramework.WebControls
{
    /// <summary>
    /// rozšířená verze dropdownlistu s funkcí RenderAsStringIfDisabled - pokud je dropdownlist disabled, vykreslí se místo input tagu pouze text
    /// </summary>
    public class CustomDropDownList : DropDownList
    {
        private bool _renderAsStringIfDisabled;

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Renders control as string if disabled")]
        public bool RenderAsStringIfDisabled
        {
            get { return _renderAsStringIfDisabled; }
            set { _renderAsStringIfDisabled = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The flag defaults to false, so disabled lists render normally unless it is set.
            if (Enabled || !RenderAsStringIfDisabled)
            {
                base.Render(writer);
            }
            else
            {
                // The text is HTML-encoded; a null SelectedItem or null text writes an empty
                // string.
                writer.WriteEncodedText( SelectedItem == null ? String.Empty : (SelectedItem.Text ?? String.Empty));
            }
        }
    }
}
