namespace ElraVo.SubPages.Licensing
{
	/// <summary>
	/// Why a headset account invitation could not be accepted (spelling as used by the callers).
	/// </summary>
	public enum HeadsetInvitationFailureReason
	{
		UserAlreayOwner,
		UserAlreayMember
	}
}
