/*
 * Holds a session's comparison roles and cameras; each getter creates an empty list when its field
 * is null, so it never returns null.
 */
using System.Collections.Generic;
using BELNEREN.Core.Models.Camera;

namespace BELNEREN.Core.Windows.Models
{
    public class SessionContent
    {
        List<BELNERENRole> rls;
        public List<BELNERENRole> ComparisonRoles { get { if(rls == null) rls = new List<BELNERENRole>(); return rls; } internal set { rls = value; } }
        List<Camera> cms;
        public List<Camera> Cameras { get { if (cms == null) cms = new List<Camera>(); return cms; } internal set { cms = value; } }
    }
}
