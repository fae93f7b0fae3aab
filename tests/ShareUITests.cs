using System.Collections.Generic;
using ShareUILibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rows of the shared PropertyTable: each battery slot is a column bound to MultiValue1..8.
    /// </summary>
    public class ShareUITests
    {
        // Slot 0 fills and announces column 1; slots past the eighth column are ignored.
        [Fact]
        public void PropertyRowSlotsFillTheirOwnColumn()
        {
            PropertyViewItem item = new PropertyViewItem();
            List<string> vChanged = new List<string>();
            item.PropertyChanged += (sender, e) => vChanged.Add(e.PropertyName);

            item.SetMultiValue(0, "95%");
            item.SetMultiValue(7, "12");
            item.SetMultiValue(8, "ignored");

            Assert.Equal("95%", item.MultiValue1);
            Assert.Equal("12", item.MultiValue8);
            Assert.Equal(string.Empty, item.MultiValue2);
            Assert.Equal(new[] { "MultiValue1", "MultiValue8" }, vChanged);
        }
    }
}
