using Newtonsoft.Json;

namespace RSV232
{
    /// <summary>
    /// Odpowiedź dla przeglądarki po podpisie ZUS: {"document": ..., "sign": ...}.
    /// </summary>
    public class SignedXmlEnvelope<TDocument, TSign>
    {
        [JsonProperty("document")]
        public TDocument Document { get; set; }

        [JsonProperty("sign")]
        public TSign Sign { get; set; }

        public SignedXmlEnvelope(TDocument document, TSign sign)
        {
            Document = document;
            Sign = sign;
        }
    }
}
