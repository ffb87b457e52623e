// Stand-in for Xamarin.Essentials: permissions, all granted (there is no permission system here).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Granted
	}

	public class PermissionException : UnauthorizedAccessException
	{
		public PermissionException(string message) : base(message)
		{
		}
	}

	public static class Permissions
	{
		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
			Task.FromResult(PermissionStatus.Granted);

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
			Task.FromResult(PermissionStatus.Granted);

		public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => false;

		public abstract class BasePermission
		{
		}

		public class BasePlatformPermission : BasePermission
		{
			/// <summary>
			/// Empty for every permission here; Essentials lists each permission's Android
			/// permissions, such as the camera's.
			/// </summary>
			public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];
		}

		public class CalendarRead : BasePlatformPermission
		{
		}

		public class CalendarWrite : BasePlatformPermission
		{
		}

		public class Camera : BasePlatformPermission
		{
		}

		public class LocationWhenInUse : BasePlatformPermission
		{
		}

		public class StorageRead : BasePlatformPermission
		{
		}
	}
}
