// Stand-in for SharePoint's server object model, which cannot run here: a plain in-memory
// replacement with only the members that the library, its tests and its example call.
using System.Collections;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Holds the entities it is given; it renders as a plain web control.
    /// </summary>
    public class PeopleEditor : WebControl
    {
        public PeopleEditor()
        {
            ResolvedEntities = new ArrayList();
            EntitySeparator = ';';
        }

        public ArrayList ResolvedEntities { get; private set; }

        public char EntitySeparator { get; set; }

        public void UpdateEntities(ArrayList entities)
        {
            ResolvedEntities = entities;
        }
    }

    public class PickerEntity
    {
        public PickerEntity()
        {
            EntityData = new Hashtable();
        }

        public string Key { get; set; }

        public string DisplayText { get; set; }

        public bool IsResolved { get; set; }

        public Hashtable EntityData { get; private set; }
    }
}
