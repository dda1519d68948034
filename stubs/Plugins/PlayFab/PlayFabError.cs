// Stands in for the PlayFab SDK's error answer (PlayFabError) and its error codes.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    /// <summary>The codes the game tests, and those the in-memory backend answers with.</summary>
    public enum PlayFabErrorCode
    {
        /// <summary>
        /// Codes take default sequential numbers in this stub, unlike the PlayFab SDK, which gives
        /// each code its own fixed number, so an int cast gives different values.
        /// </summary>
        Success,
        UnknownError,
        InvalidParams,
        AccountNotFound,
        AccountBanned,
        InvalidUsernameOrPassword,
        UsernameNotAvailable,
        NotAuthenticated,
        LinkedAccountAlreadyClaimed,
        ItemNotFound,
        StoreNotFound,
        WrongPrice,
        InsufficientFunds,
        NoRemainingUses,
        UsersAlreadyFriends,
        CouponCodeNotFound,
        CouponAlreadyRedeemed,
        InvalidEmailAddress,
        InvalidReceipt,
        ReceiptAlreadyUsed,
        ContentNotFound,
        OverLimit,
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public string GenerateErrorReport()
        {
            StringBuilder report = new StringBuilder(ErrorMessage);
            if (ErrorDetails != null)
                foreach (KeyValuePair<string, List<string>> detail in ErrorDetails)
                    foreach (string message in detail.Value)
                        report.Append('\n').Append(detail.Key).Append(": ").Append(message);
            return report.ToString();
        }

        public override string ToString()
        {
            return GenerateErrorReport();
        }
    }
}
