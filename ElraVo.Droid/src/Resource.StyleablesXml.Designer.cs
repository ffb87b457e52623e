#pragma warning disable 1591

namespace ElraVo.Droid {
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			public const int image_share_filepaths = 2132017152;
			
			public const int xamarin_essentials_fileprovider_file_paths = 2132017153;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}

}
#pragma warning restore 1591
