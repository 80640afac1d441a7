/*
 * Holds serializable details of one person; only HrID can be changed after construction.
 */
using System;

namespace Extreme.SPFramework.DomainModel
{
    [Serializable]
    public class PersonInfo
    {
        /// <summary>
        /// Leaves ID at zero and HrID, FullName and Email null; only the full constructor sets
        /// them.
        /// </summary>
        public PersonInfo(string loginName)
        {
            this.LoginName = loginName;
        }

        public PersonInfo(int id, string hrID, string loginName, string name, string email)
        {
            this.ID = id;
            this.HrID = hrID;
            this.LoginName = loginName;
            // The name argument is stored as FullName.
            this.FullName = name;
            this.Email = email;
        }

        public int ID { get; private set; }

        public string HrID { get; set; }

        public string LoginName { get; private set; }

        public string FullName { get; private set; }

        public string Email { get; private set; }
    }
}
