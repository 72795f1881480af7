// Stand-in for the status enum of DotNetNuke 4's MemberRole assembly: the reasons the
// stand-in's UserController refuses a new user.
namespace Microsoft.ScalableHosting.Security
{
    public enum MembershipCreateStatus
    {
        Success = 0,
        InvalidUserName = 1,
        InvalidPassword = 2,
        DuplicateUserName = 6
    }
}
