using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;

namespace Extreme.SPFramework.WebControls
{
    /// <summary>
    /// rozšířená verze textboxu s funkcí RenderAsStringIfDisabled - pokud je textbox disabled, vykreslí se místo input tagu pouze text
    /// </summary>
    public class CustomTextBox : TextBox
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
            // The normal input is rendered unless the control is disabled and the flag is set;
            // enabled controls ignore the flag.
            if (Enabled || !RenderAsStringIfDisabled)
            {
                base.Render(writer);
            }
            else
            {
                // Encoded so the text is shown literally, with no markup; a null Text renders as
                // nothing.
                writer.WriteEncodedText(Text ?? string.Empty);
            }
        }
    }
}
