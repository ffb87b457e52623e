// Stand-in for the Java and runtime parts of Mono.Android (Java.*, Javax.*, Java.Interop, Android.Runtime) that ElraVo.Droid uses.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer,
		TransferLocalRef,
		TransferGlobalRef
	}

	public static class Extensions
	{
		public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject =>
			instance == null ? null : (T)instance;
	}

	// The ids here are the constants in the Resource classes, so there is nothing to update.
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Java.Interop
{
	using Android.Runtime;

	public static class JavaObjectExtensions
	{
		public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject =>
			instance == null ? null : (T)instance;
	}
}

namespace Java.Lang
{
	using Android.Runtime;

	public class Object : IJavaObject, IDisposable
	{
		public Object()
		{
		}

		protected Object(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class Throwable : System.Exception, IJavaObject
	{
		public Throwable()
		{
		}

		public Throwable(string message) : base(message)
		{
		}
	}

	public class Error : Throwable
	{
		public Error(string message) : base(message)
		{
		}
	}

	public class IllegalStateException : Throwable
	{
		public IllegalStateException(string message) : base(message)
		{
		}
	}

	public class IllegalArgumentException : Throwable
	{
		public IllegalArgumentException(string message) : base(message)
		{
		}
	}

	public class NullPointerException : Throwable
	{
		public NullPointerException()
		{
		}
	}

	public class Class : Object
	{
		Class(Type type)
		{
			Type = type;
		}

		internal Type Type { get; }

		public static Class FromType(Type type) => new Class(type);
	}

	public class Integer : Object
	{
		public Integer(int value)
		{
			Value = value;
		}

		internal int Value { get; }
	}

	public class Thread : Object
	{
	}
}

namespace Java.Nio
{
	public class ByteBuffer : Java.Lang.Object
	{
		readonly byte[] bytes;

		internal ByteBuffer(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public int Capacity() => bytes.Length;

		public ByteBuffer Get(byte[] dst)
		{
			// Copies only what fits and keeps no position; Java's get throws
			// BufferUnderflowException when dst is longer than what remains, and it advances the
			// position.
			Array.Copy(bytes, dst, System.Math.Min(bytes.Length, dst.Length));
			return this;
		}
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		readonly string name;

		Locale(string name)
		{
			this.name = name;
		}

		// The phone's language is this machine's; with none set it is Android's own default, en_US.
		public static Locale Default =>
			new Locale(string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? "en_US" : CultureInfo.CurrentUICulture.Name.Replace('-', '_'));

		public override string ToString() => name;
	}
}

namespace Java.Util.Concurrent.Atomic
{
	public class AtomicInteger : Java.Lang.Object
	{
		int value;

		public AtomicInteger(int initialValue)
		{
			value = initialValue;
		}

		public int IncrementAndGet() => Interlocked.Increment(ref value);
	}
}

namespace Java.Security
{
	public class KeyStore : Java.Lang.Object
	{
	}
}

namespace Java.Security.Cert
{
	public class Certificate : Java.Lang.Object
	{
	}

	public class X509Certificate : Certificate
	{
		internal X509Certificate(byte[] encoded)
		{
			Encoded = encoded;
		}

		internal byte[] Encoded { get; }
	}

	public class CertificateFactory : Java.Lang.Object
	{
		/// <summary>
		/// The type is ignored; Java throws CertificateException for a type with no provider.
		/// </summary>
		public static CertificateFactory GetInstance(string type) => new CertificateFactory();

		public Certificate GenerateCertificate(Stream inStream)
		{
			// Nothing is parsed, so any bytes become a certificate, and a null stream gives null;
			// Java throws CertificateException for data that is not a certificate.
			if (inStream == null)
				return null;
			var buffer = new MemoryStream();
			inStream.CopyTo(buffer);
			return new X509Certificate(buffer.ToArray());
		}
	}
}

namespace Javax.Net.Ssl
{
	using Android.Runtime;
	using Java.Security;
	using Java.Security.Cert;

	public interface ITrustManager : IJavaObject
	{
	}

	public interface IX509TrustManager : ITrustManager
	{
		X509Certificate[] GetAcceptedIssuers();
	}

	public class TrustManagerFactory : Java.Lang.Object
	{
		public static string DefaultAlgorithm => "PKIX";

		public static TrustManagerFactory GetInstance(string algorithm) => new TrustManagerFactory();

		public void Init(KeyStore keyStore)
		{
		}

		// The phone's certificate store is not here: its one trust manager knows no issuer.
		public ITrustManager[] GetTrustManagers() => new ITrustManager[] { new X509TrustManager() };

		class X509TrustManager : Java.Lang.Object, IX509TrustManager
		{
			public X509Certificate[] GetAcceptedIssuers() => new X509Certificate[0];
		}
	}
}

namespace Xamarin.Android.Net
{
	using System.Collections.Generic;
	using System.Net.Http;
	using Java.Security.Cert;

	public class AndroidClientHandler : HttpClientHandler
	{
		/// <summary>
		/// Only stored; this handler never uses these certificates when it connects.
		/// </summary>
		public IList<Certificate> TrustedCerts { get; set; }
	}
}
