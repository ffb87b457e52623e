/*
 * Base subpage holding overridable state on whether an activation code was resent, and the email
 * address it went to.
 */
namespace ElraVo.SubPages.Licensing
{
    public class ActivateHeadsetBaseSubPage : BaseSubPage
    {
        public virtual bool ShowActivationCodeResentInfo { get; set; }

        public virtual string ActivationCodeResentToEmail { get; set; } = "";
    }
}
