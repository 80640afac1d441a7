/*
 * Checks that CustomTextBox and CustomDropDownList render normal markup while enabled, and only
 * their HTML-encoded value once disabled with RenderAsStringIfDisabled set.
 */
using Extreme.SPFramework.WebControls;
using Xunit;

namespace Extreme.SPFramework.Tests
{
    public class WebControlTests
    {
        [Fact]
        public void CustomTextBoxRendersOnlyEncodedTextWhenDisabled()
        {
            var textBox = new CustomTextBox { Text = "a<b", RenderAsStringIfDisabled = true };
            Assert.Contains("<input", TestWeb.Render(textBox));

            textBox.Enabled = false;
            Assert.Equal("a&lt;b", TestWeb.Render(textBox));
        }

        [Fact]
        public void CustomDropDownListRendersOnlyTheEncodedSelectionWhenDisabled()
        {
            var dropDownList = new CustomDropDownList { RenderAsStringIfDisabled = true };
            dropDownList.Items.Add("x<y");
            Assert.Contains("<select", TestWeb.Render(dropDownList));

            dropDownList.Enabled = false;
            // No item was selected, so the only item counts as the selection.
            Assert.Equal("x&lt;y", TestWeb.Render(dropDownList));
            dropDownList.Items.Clear();
            // With no items there is no selection, so the disabled list renders nothing at all.
            Assert.Equal(string.Empty, TestWeb.Render(dropDownList));
        }
    }
}
