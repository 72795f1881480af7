// Stand-in for DotNetNuke 4's users API (UserController, UserInfo, its membership and profile),
// kept in PostgreSQL: users, userportals and userprofile (one value per user and property name).
namespace DotNetNuke.Entities.Users
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DotNetNuke.Data;
    using Microsoft.ScalableHosting.Security;

    public class UserInfo
    {
        private UserMembership objMembership = new UserMembership();
        private UserProfile objProfile = new UserProfile();

        public int UserID { get; set; }
        public int PortalID { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }

        public UserMembership Membership
        {
            get { return objMembership; }
            set { objMembership = value ?? new UserMembership(); }
        }

        public UserProfile Profile
        {
            get { return objProfile; }
            set { objProfile = value ?? new UserProfile(); }
        }
    }

    public class UserMembership
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Approved { get; set; }
    }

    public class ProfilePropertyDefinition
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class ProfilePropertyDefinitionCollection : List<ProfilePropertyDefinition>
    {
        /// <summary>The named property; one with an empty value when the user has none yet.</summary>
        public ProfilePropertyDefinition GetByName(string Name)
        {
            // A missing name adds an empty property and returns it, where DotNetNuke's GetByName
            // returns null. So even reading a profile field here creates an entry, which
            // UpdateProfile later writes as an empty string.
            ProfilePropertyDefinition objProperty = Find(p => p.PropertyName == Name);
            if (objProperty == null)
            {
                objProperty = new ProfilePropertyDefinition { PropertyName = Name, PropertyValue = "" };
                Add(objProperty);
            }
            return objProperty;
        }
    }

    public class UserProfile
    {
        private readonly ProfilePropertyDefinitionCollection objProperties = new ProfilePropertyDefinitionCollection();

        public ProfilePropertyDefinitionCollection ProfileProperties
        {
            get { return objProperties; }
        }

        public string FirstName { get { return Get("FirstName"); } set { Set("FirstName", value); } }
        public string LastName { get { return Get("LastName"); } set { Set("LastName", value); } }
        public string Street { get { return Get("Street"); } set { Set("Street", value); } }
        public string Unit { get { return Get("Unit"); } set { Set("Unit", value); } }
        public string Country { get { return Get("Country"); } set { Set("Country", value); } }
        public string Region { get { return Get("Region"); } set { Set("Region", value); } }
        public string PostalCode { get { return Get("PostalCode"); } set { Set("PostalCode", value); } }
        public string Telephone { get { return Get("Telephone"); } set { Set("Telephone", value); } }
        public string Cell { get { return Get("Cell"); } set { Set("Cell", value); } }
        public string Fax { get { return Get("Fax"); } set { Set("Fax", value); } }

        /// <summary>Offset from UTC in minutes.</summary>
        public int TimeZone
        {
            get { int intOffset; int.TryParse(Get("TimeZone"), out intOffset); return intOffset; }
            set { Set("TimeZone", value.ToString()); }
        }

        private string Get(string strName)
        {
            return objProperties.GetByName(strName).PropertyValue;
        }

        private void Set(string strName, string strValue)
        {
            objProperties.GetByName(strName).PropertyValue = strValue;
        }
    }

    public class UserController
    {
        private const string UserQuery =
            "SELECT u.userid, u.username, u.firstname, u.lastname, u.displayname, u.email, u.password, u.approved, up.portalid " +
            "FROM users u JOIN userportals up ON up.userid = u.userid AND up.portalid = @p0 WHERE ";

        public UserInfo GetUser(int PortalId, int UserId)
        {
            return FindUser(UserQuery + "u.userid = @p1", PortalId, UserId);
        }

        public UserInfo GetUserByUsername(int PortalId, string Username)
        {
            return FindUser(UserQuery + "u.username = @p1::citext", PortalId, Username);
        }

        public static UserInfo GetUserByName(int PortalId, string Username)
        {
            return new UserController().GetUserByUsername(PortalId, Username);
        }

        /// <summary>Adds the user to its portal: the new UserID, or minus the reason it was refused.</summary>
        public int AddUser(UserInfo objUser, bool AddToMembershipProvider)
        {
            // AddToMembershipProvider is not read and a users row is always inserted, whereas
            // DotNetNuke with false only adds an existing membership user to the portal.
            if (string.IsNullOrEmpty(objUser.Username))
                return -(int)MembershipCreateStatus.InvalidUserName;
            if (string.IsNullOrEmpty(objUser.Membership.Password))
                return -(int)MembershipCreateStatus.InvalidPassword;
            DataProvider objData = DataProvider.Instance();
            if (Convert.ToInt32(objData.ExecuteScalar("SELECT count(*) FROM users WHERE username = @p0::citext", objUser.Username)) > 0)
                return -(int)MembershipCreateStatus.DuplicateUserName;
            objUser.UserID = Convert.ToInt32(objData.ExecuteScalar(
                "INSERT INTO users (username, firstname, lastname, displayname, email, password, approved) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING userid",
                objUser.Username, objUser.FirstName ?? "", objUser.LastName ?? "", objUser.FullName ?? "",
                objUser.Membership.Email ?? "", objUser.Membership.Password, objUser.Membership.Approved));
            objData.ExecuteNonQuery("INSERT INTO userportals (userid, portalid) VALUES (@p0, @p1)", objUser.UserID, objUser.PortalID);
            UpdateProfile(objUser);
            return objUser.UserID;
        }

        public static MembershipCreateStatus CreateUser(ref UserInfo objUser)
        {
            int intResult = new UserController().AddUser(objUser, true);
            return intResult > 0 ? MembershipCreateStatus.Success : (MembershipCreateStatus)(-intResult);
        }

        /// <summary>Writes what the UserInfo carries; a field left null keeps its stored value.</summary>
        public void UpdateUser(UserInfo objUser)
        {
            DataProvider objData = DataProvider.Instance();
            if (objUser.UserID <= 0)
                objUser.UserID = Convert.ToInt32(objData.ExecuteScalar("SELECT userid FROM users WHERE username = @p0::citext", objUser.Username));
            objData.ExecuteNonQuery(
                "UPDATE users SET firstname = COALESCE(@p1, firstname), lastname = COALESCE(@p2, lastname), " +
                "displayname = COALESCE(@p3, displayname), email = COALESCE(@p4, email), " +
                "password = COALESCE(@p5, password), approved = @p6 WHERE userid = @p0",
                objUser.UserID, objUser.FirstName, objUser.LastName, objUser.FullName,
                objUser.Membership.Email, objUser.Membership.Password, objUser.Membership.Approved);
            UpdateProfile(objUser);
        }

        public static void UpdateUser(int PortalId, UserInfo objUser)
        {
            new UserController().UpdateUser(objUser);
        }

        public void DeleteUser(int PortalId, int UserId)
        {
            DataProvider.Instance().ExecuteNonQuery("DELETE FROM users WHERE userid = @p0", UserId);
        }

        /// <summary>Sets the new password when the old one is the stored one.</summary>
        public bool SetPassword(UserInfo objUser, string oldPassword, string newPassword)
        {
            return DataProvider.Instance().ExecuteNonQuery(
                "UPDATE users SET password = @p2 WHERE userid = @p0 AND password = @p1",
                objUser.UserID, oldPassword, newPassword) == 1;
        }

        public static string GetPassword(ref UserInfo objUser, string PasswordAnswer)
        {
            // PasswordAnswer is ignored and the stored password is returned. DotNetNuke hands the
            // answer to the membership provider, which can refuse a wrong one.
            return (string)DataProvider.Instance().ExecuteScalar("SELECT password FROM users WHERE userid = @p0", objUser.UserID);
        }

        public static string GeneratePassword()
        {
            // The views show the password in a text box and post it back: none with '<' or '&', which request validation refuses.
            string password;
            do password = System.Web.Security.Membership.GeneratePassword(7, 0);
            while (password.IndexOfAny(new[] { '<', '&' }) >= 0);
            return password;
        }

        private static UserInfo FindUser(string sql, params object[] values)
        {
            UserInfo objUser;
            DataProvider objData = DataProvider.Instance();
            using (IDataReader dr = objData.ExecuteReader(sql, values))
            {
                if (!dr.Read())
                    return null;
                objUser = new UserInfo
                {
                    UserID = dr.GetInt32(0), Username = dr.GetString(1), FirstName = dr.GetString(2),
                    LastName = dr.GetString(3), FullName = dr.GetString(4), PortalID = dr.GetInt32(8)
                };
                objUser.Membership.Username = objUser.Username;
                objUser.Membership.Email = dr.GetString(5);
                objUser.Membership.Password = dr.GetString(6);
                objUser.Membership.Approved = dr.GetBoolean(7);
            }
            using (IDataReader dr = objData.ExecuteReader(
                "SELECT propertyname, propertyvalue FROM userprofile WHERE userid = @p0", objUser.UserID))
            {
                while (dr.Read())
                    objUser.Profile.ProfileProperties.GetByName(dr.GetString(0)).PropertyValue = dr.GetString(1);
            }
            return objUser;
        }

        private static void UpdateProfile(UserInfo objUser)
        {
            foreach (ProfilePropertyDefinition objProperty in objUser.Profile.ProfileProperties)
            {
                if (objProperty.PropertyValue == null)
                    continue;
                DataProvider.Instance().ExecuteNonQuery(
                    "INSERT INTO userprofile (userid, propertyname, propertyvalue) VALUES (@p0, @p1, @p2) " +
                    "ON CONFLICT (userid, propertyname) DO UPDATE SET propertyvalue = excluded.propertyvalue",
                    objUser.UserID, objProperty.PropertyName, objProperty.PropertyValue);
            }
        }
    }
}
