/*
 * Records a user's membership in one organisation, with its parent organisation and the join date.
 */
using System;

namespace AViewer.Entitys
{
    class LinkOrg
    {
        public string UserID { get; set; }
        public string OrgID { get; set; }
        public string OrgName { get; set; }
        public string ParentOrgID { get; set; }
        public DateTime JoinDate { get; internal set; }
    }
}
