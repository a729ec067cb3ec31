/*
 * Returns the IM label unchanged: each listed case maps a name to the identical string, and the
 * default case hands the input back, so an unknown label, or null, comes out exactly as it went
 * in.
 */
namespace PriviZo.Functions.WebBackup
{
    public class IMConvertHelper
    {
        public static string IMLabelConvert(string imlabelSource)
        {
            string targetIM = string.Empty;
            switch(imlabelSource)
            { 
                case "AIM":
                    targetIM = "AIM";
                    break;
                
                case "Yahoo":
                    targetIM = "Yahoo";
                    break;

                case "MSN":
                    targetIM = "MSN";
                    break;

                case "ICQ":
                    targetIM = "ICQ";
                    break;

                case "Jabber":
                    targetIM = "Jabber";
                    break;

                default:
                    targetIM = imlabelSource;
                    break;
            }

            return targetIM;
        }
    }
}
