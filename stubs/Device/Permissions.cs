// Stand-in for Plugin.Permissions (not served): the OS permission prompt. The phone host asks
// allow/deny; the answer is remembered as a phone does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location, LocationAlways, LocationWhenInUse, Camera }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        /// <summary>Set by the phone host: shows the prompt for a permission, true for allow.</summary>
        public static Func<Permission, Task<bool>> Prompt = p => Task.FromResult(false);

        /// <summary>The answers given so far.</summary>
        public static readonly Dictionary<Permission, PermissionStatus> Answers = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(Answers.TryGetValue(permission, out PermissionStatus status) ? status : PermissionStatus.Unknown);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (Permission p in permissions)
            {
                if (!Answers.ContainsKey(p))
                    Answers[p] = await Prompt(p) ? PermissionStatus.Granted : PermissionStatus.Denied;
                results[p] = Answers[p];
            }
            return results;
        }
    }
}
