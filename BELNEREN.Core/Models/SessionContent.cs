/*
 * Gives a session's comparison roles and cameras as lists that are never null to readers.
 */
using System;
using System.Collections.Generic;

namespace BELNEREN.Core.Models
{
    public class SessionContent
    {
        private List<Comparison.BELNERENRole> rls = null;
        public List<Comparison.BELNERENRole> ComparisonRoles
        {
            get
            {
                // Created lazily on first read; assigning null through the internal setter makes
                // the next read return a new empty list.
                if (rls == null)
                {
                    rls = new List<Comparison.BELNERENRole>();
                }
                return rls;
            }
            internal set
            {
                rls = value;
            }
        }

        private List<Camera.Camera> cms = null;
        public List<Camera.Camera> Cameras
        {
            get
            {
                // Same lazy pattern as ComparisonRoles: a null value is replaced by an empty list
                // when read.
                if (cms == null)
                {
                    cms = new List<Camera.Camera>();
                }
                return cms;
            }
            internal set
            {
                cms = value;
            }
        }
    }
}
