// Stand-in for DotNetNuke 4's roles API (RoleController), kept in PostgreSQL: roles, userroles.
namespace DotNetNuke.Security.Roles
{
    using System;
    using System.Collections;
    using System.Data;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Data;

    public class RoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }

    public class UserRoleInfo
    {
        public int UserID { get; set; }
        public int RoleID { get; set; }
    }

    public class RoleController
    {
        public ArrayList GetPortalRoles(int PortalId)
        {
            ArrayList arrRoles = new ArrayList();
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT roleid, rolename FROM roles WHERE portalid = @p0 ORDER BY roleid", PortalId))
            {
                while (dr.Read())
                    arrRoles.Add(new RoleInfo { RoleID = dr.GetInt32(0), RoleName = dr.GetString(1) });
            }
            return arrRoles;
        }

        /// <summary>The names of the user's roles in the portal.</summary>
        public string[] GetRolesByUser(int UserId, int PortalId)
        {
            ArrayList arrNames = new ArrayList();
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT r.rolename FROM userroles ur JOIN roles r ON r.roleid = ur.roleid " +
                "WHERE ur.userid = @p0 AND r.portalid = @p1 ORDER BY r.roleid", UserId, PortalId))
            {
                while (dr.Read())
                    arrNames.Add(dr.GetString(0));
            }
            return (string[])arrNames.ToArray(typeof(string));
        }

        public string[] GetPortalRolesByUser(int UserId, int PortalId)
        {
            return GetRolesByUser(UserId, PortalId);
        }

        public UserRoleInfo GetUserRole(int PortalID, int UserId, int RoleId)
        {
            using (IDataReader dr = DataProvider.Instance().ExecuteReader(
                "SELECT userid, roleid FROM userroles WHERE userid = @p0 AND roleid = @p1", UserId, RoleId))
            {
                return dr.Read() ? new UserRoleInfo { UserID = dr.GetInt32(0), RoleID = dr.GetInt32(1) } : null;
            }
        }

        public void AddUserRole(int PortalID, int UserId, int RoleId, DateTime ExpiryDate)
        {
            // A role the user already holds is left unchanged, expiry date included, whereas
            // DotNetNuke's AddUserRole updates the expiry date of an existing user role.
            DataProvider.Instance().ExecuteNonQuery(
                "INSERT INTO userroles (userid, roleid, expirydate) VALUES (@p0, @p1, @p2) ON CONFLICT (userid, roleid) DO NOTHING",
                UserId, RoleId, ExpiryDate == Null.NullDate ? (object)null : ExpiryDate);
        }

        public void DeleteUserRole(int PortalId, int UserId, int RoleId)
        {
            DataProvider.Instance().ExecuteNonQuery("DELETE FROM userroles WHERE userid = @p0 AND roleid = @p1", UserId, RoleId);
        }
    }
}
