using System;
using Objects.stash;
using Utils;

namespace Objects
{
    /// <summary>
    /// A kind of loot, with how it is redeemed. A fragment's loot type carries its group.
    /// </summary>
    [Serializable]
    public class LootType : ChestScreen
    {
        public enum RedemptionPathway
        {
            None,
            Satchel,
            Global_Code,
            Unique_Codes,
            Mail,
            Cashier
        }

        public enum RedemptionFailReason
        {
            None,
            Email
        }

        public Group group;

        /// <summary>
        /// redemption_pathway names the pathway in any case ("global_code" is Global_Code); anything
        /// else is None.
        /// </summary>
        public RedemptionPathway GetPathwayType()
        {
            RedemptionPathway pathway;
            return Enum.TryParse(redemption_pathway, true, out pathway) ? pathway : RedemptionPathway.None;
        }

        /// <summary>
        /// Redeeming needs the current user's redemption e-mail.
        /// </summary>
        public RedemptionFailReason RedemptionCanProceed()
        {
            return CurrentUser.GetUser().cash_out_email.ThisStringIsNullOrWhiteSpace()
                ? RedemptionFailReason.Email
                : RedemptionFailReason.None;
        }

        public string GetRedemptionSuccessString()
        {
            switch (GetPathwayType())
            {
                case RedemptionPathway.Mail:
                    return "Success! Your " + name + " will be mailed to the address in your profile.";
                case RedemptionPathway.Cashier:
                    return "Success! Your " + name + " will be paid to your redemption email.";
                default:
                    return string.Empty;
            }
        }
    }
}
