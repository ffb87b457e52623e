/*
 * Carries the block_type detail of a user deletion error, expected to be one of the BlockTypes
 * strings, as a public field rather than a property.
 */
using Newtonsoft.Json;

namespace ElraVo.Models
{
    public class DeleteUserErrorMetaModel
    {
        public static class BlockTypes
        {
            public const string CLINICIAN = "clinician";
            public const string RETURN_REQUEST = "return-request";
            public const string SUBSCRIPTION = "subscription";
            public const string ORDER = "order";
        }

        [JsonProperty("block_type")]
        public string BlockType = null!;
    }
}
