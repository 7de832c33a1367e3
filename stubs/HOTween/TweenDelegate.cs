// Stand-in for the HOTween tween library: callback delegate types.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();

		public delegate void TweenCallbackWParms(TweenEvent callbackData);
	}
}
