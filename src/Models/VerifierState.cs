/*
 * The register state stored in the operation context before a cheque, as JSON. It holds only the
 * total income sum, which is null in the empty state used when nothing was stored.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Models
{
    internal class VerifierState
    {
        public decimal? TotalIncomeSum { get; set; }

        public string SerializeState() => JsonConvert.SerializeObject(this);

        public static VerifierState DeserializeState(string state) => JsonConvert.DeserializeObject<VerifierState>(state);
    }
}
