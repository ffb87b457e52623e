#pragma warning disable 1591

namespace ElraVo.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{

			// aapt resource value: 0x7f070000
			public const int Corner = 2131165184;

			// aapt resource value: 0x7f070001
			public const int ic_fluent_stop_24_filled = 2131165185;

			// aapt resource value: 0x7f070002
			public const int ic_notification = 2131165186;

			// aapt resource value: 0x7f070003
			public const int notification_white = 2131165187;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}

		public partial class Id
		{

			// aapt resource value: 0x7f080000
			public const int cameraTexture = 2131230720;

			// aapt resource value: 0x7f080001
			public const int pip_stimulation_animation = 2131230721;

			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}
		}

		public partial class Layout
		{

			// aapt resource value: 0x7f0b0000
			public const int Tabbar = 2131427328;

			// aapt resource value: 0x7f0b0001
			public const int Toolbar = 2131427329;

			// aapt resource value: 0x7f0b0002
			public const int camera = 2131427330;

			// aapt resource value: 0x7f0b0003
			public const int pip_stimulation = 2131427331;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
	}
}
#pragma warning restore 1591
