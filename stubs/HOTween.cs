// Stand-in for HOTween (Holoville): the visual editor's HOTweenComponent and its generated tweeners, as the game's scripts use them.
using System.Collections.Generic;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		public string id = "";
		public bool isPaused = true;

		public void Play()
		{
			isPaused = false;
		}
	}
}

namespace Holoville.HOTween
{
	public class Tweener : Core.ABSTweenComponent
	{
	}
}

public class HOTweenComponent : UnityEngine.MonoBehaviour
{
	public List<Holoville.HOTween.Tweener> generatedTweeners = new List<Holoville.HOTween.Tweener>();
}
