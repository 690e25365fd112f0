/*
 * Holds constant relative request paths, two ending in a query key awaiting a value.
 */
namespace lansaTor.Utils
{
    public class ApiUrls
    {
        public const string GetTokenUrl = "/L1_mtp/app/getToken?mid=";

        public const string GetRemainTransDurationUrl = "/L1_mtp/app/remain/trans/duration";

        public const string ThirdPartyGetTokenUrl = "/L1_mtp/third-party/getToken?mid=";
    }
}
