// Stand-in for the Plugin.Permissions package (not served here): checks and requests runtime
// permissions. The device answers a request with what the host grants
// (AndroidStub.Device.GrantedPermissions / GrantAllPermissions), delivered to
// OnRequestPermissionsResult on the UI thread as the system's reply.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using PM = Android.Content.PM;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// The real enum also lists Calendar, Camera, Contacts, Location, Microphone, Phone, Sms and
    /// others, but only Storage exists here.
    /// </summary>
    public enum Permission
    {
        Storage,
    }

    /// <summary>
    /// The real enum also has Disabled and Restricted.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown,
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        const int RequestCode = 25;
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly object gate = new object();
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> pending;
        Permission[] pendingPermissions;

        static string[] AndroidNames(Permission permission) => permission switch
        {
            Permission.Storage => new[] { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" },
            _ => new string[0],
        };

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            var names = AndroidNames(permission);
            if (names.Length == 0)
                return Task.FromResult(PermissionStatus.Unknown);
            return Task.FromResult(names.All(AndroidStub.Device.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>True once the user has turned the permission down before.</summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(AndroidNames(permission).Any(AndroidStub.Device.WasDenied));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            string[] names;
            lock (gate)
            {
                if (pending != null)
                    return pending.Task;
                pending = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>(TaskCreationOptions.RunContinuationsAsynchronously);
                pendingPermissions = permissions;
                // The real library asks the system only for permissions not yet granted and
                // returns at once when all are. This stub puts every named permission to the
                // device.
                names = permissions.SelectMany(AndroidNames).Distinct().ToArray();
            }
            var task = pending.Task;
            // The system's permission prompt: the user answers as the device grants.
            var grants = names.Select(AndroidStub.Device.AskPermission).ToArray();
            AndroidStub.Device.Post(() => OnRequestPermissionsResult(RequestCode, names, grants));
            return task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, PM.Permission[] grantResults)
        {
            TaskCompletionSource<Dictionary<Permission, PermissionStatus>> done;
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (gate)
            {
                if (requestCode != RequestCode || pending == null)
                    return;
                foreach (var permission in pendingPermissions)
                {
                    var names = AndroidNames(permission);
                    if (names.Length == 0)
                    {
                        results[permission] = PermissionStatus.Unknown;
                        continue;
                    }
                    // A cancelled request has no results, which counts as denied.
                    bool granted = names.All(n =>
                    {
                        int i = System.Array.IndexOf(permissions, n);
                        return i >= 0 && i < grantResults.Length && grantResults[i] == PM.Permission.Granted;
                    });
                    results[permission] = granted ? PermissionStatus.Granted : PermissionStatus.Denied;
                }
                done = pending;
                pending = null;
                pendingPermissions = null;
            }
            done.TrySetResult(results);
        }
    }
}
