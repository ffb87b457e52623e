using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ElraVo.Api
{
    /// <summary>
    /// A response whose fresh copy ResponseCacher compares with the cached one, so that listeners
    /// can skip rebuilding what has not changed.
    /// </summary>
    public class ComparableResponseModel
    {
        /// <summary>
        /// Only the members that deserialization can set back: the JSON data, including private
        /// [JsonProperty] members, and no computed getters, whose values change with time.
        /// ResponseCacher stores responses with the same settings.
        /// </summary>
        internal static readonly JsonSerializerSettings DataSettings = new JsonSerializerSettings
        {
            ContractResolver = new DataContractResolver(),
        };

        /// <summary>
        /// True when both carry the same data.
        /// </summary>
        public bool ContentEquals(ComparableResponseModel other)
        {
            return other != null &&
                   JsonConvert.SerializeObject(this, DataSettings) == JsonConvert.SerializeObject(other, DataSettings);
        }

        private class DataContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= !property.Writable;
                return property;
            }
        }
    }
}
