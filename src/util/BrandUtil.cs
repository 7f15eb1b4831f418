/*
 * Maps the static brandId to per-brand UI strings, images and an agent name string; ids 1, 2 and 3
 * select the three named brands, and any other value, including the field's default of 0, gets the
 * default branding.
 */
using System.Drawing;

namespace ZENNEVEL.util
{
    class BrandUtil
    {
        /// <summary>
        /// Every getter reads this on each call, so changing it switches all later lookups at once;
        /// nothing here validates the value.
        /// </summary>
        public static int brandId;
        //Talvozo US is free but requires a card, therefore the print string
        public static bool freeCard = false;
        /// <summary>
        /// Returns the window title; e.g. brandId 2 gives the VIP title, while brandId 7 falls
        /// through to the default title.
        /// </summary>
        public static string getFormTitle()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return "ONE Preferences";
                //VIP
                case 2:
                    return "VIP Preferences";
                //TalvoZo
                case 3:
                    return "TalvoZo Preferences";
                default:
                    return "MITEVEX Hotspot Preferences";
            }
        }

        /// <summary>
        /// Returns a bitmap from the project resources; each case reads a different resource
        /// property, so adding a brand needs a matching resource.
        /// </summary>
        public static Bitmap getLogo()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return ZENNEVEL.Properties.Resources.one_logo;
                //VIP
                case 2:
                    return ZENNEVEL.Properties.Resources.vip_logo;
                //TalvoZo
                case 3:
                    return ZENNEVEL.Properties.Resources.talvozo_logo;
                default:
                    return ZENNEVEL.Properties.Resources.sun_logo;
            }
        }

        /// <summary>
        /// Same brand choice as getLogo, returning the icon resource instead.
        /// </summary>
        public static Icon getIcon()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return ZENNEVEL.Properties.Resources.one_icon;
                //VIP
                case 2:
                    return ZENNEVEL.Properties.Resources.vip_icon;
                //TalvoZo
                case 3:
                    return ZENNEVEL.Properties.Resources.talvozo_icon;
                default:
                    return ZENNEVEL.Properties.Resources.sun_icon;
            }            
        }
        /// <summary>
        /// The three branded cases share one message, so only the default text differs; the same
        /// pattern holds for getRadiusErrorMessage.
        /// </summary>
        public static string getWISPrNotPresentMessage()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return "Not valid authentication method";
                //VIP
                case 2:
                    return "Not valid authentication method";
                //TalvoZo
                case 3:
                    return "Not valid authentication method";
                default:
                    return "WISPr not present";
            }            
        }
        /// <summary>
        /// Returns text for when the authentication server is unreachable, shared by all three
        /// branded ids.
        /// </summary>
        public static string getRadiusErrorMessage()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return "No connection to server";
                //VIP
                case 2:
                    return "No connection to server";
                //TalvoZo
                case 3:
                    return "No connection to server";
                default:
                    return "RADIUS server is not responding";
            }            
        }
        /// <summary>
        /// Returns a per-brand agent name; the default branch covers unset or unknown ids.
        /// </summary>
        public static string getUserAgentName()
        {
            switch (BrandUtil.brandId)
            {
                //ONE
                case 1:
                    return "One Access";
                //VIP
                case 2:
                    return "Vip Access";
                //TalvoZo
                case 3:
                    return "TalvoZo Access";
                default:
                    return "SWAccess";
            }            
        }
    }
}
