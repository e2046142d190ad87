// Stand-in for the phone's permission service (UnityEngine.Android): INTERNET is a normal
// permission, so it is always granted.
namespace UnityEngine.Android
{
    public static class Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) { return permission == "android.permission.INTERNET"; }
        public static void RequestUserPermission(string permission) { }
    }
}
