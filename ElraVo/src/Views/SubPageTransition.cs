namespace ElraVo.Views
{
	/// <summary>
	/// How a sub page enters or leaves the SubPageContainer.
	/// </summary>
	public enum SubPageTransition
	{
		None,
		SlideHorizontal,
		SlideVertical,
		Fade
	}
}
