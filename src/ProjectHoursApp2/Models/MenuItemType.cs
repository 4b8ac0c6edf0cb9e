/*
 * Lists the entries a menu item can stand for, such as Home, Timer, Reports, LogOff and a None
 * value.
 */
namespace ProjectHoursApp2.Models
{
    public enum MenuItemType
    {
        Browse,
        About,
        LogOff,
        AddHours,
        AddMaterials,
        None,
        Home,
        Timer,
        Settings,
        Login,
        WebSite,
        InviteUser,
        ManageProjects,
        Reports,
        TryOut,
        TryOutNext,
        Demo,
        FreeSignUp,
        ApproveHours
    }

}
