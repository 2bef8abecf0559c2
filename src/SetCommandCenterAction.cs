/*
 * Records a nation as the origin player's command center. A local player sees an animation and
 * sound, and Execute runs only from the animator's completion callback. Other players get Execute
 * at once in Run.
 */
using UnityEngine;

public class SetCommandCenterAction : PlayerAction {
	private Nation location;
	private bool showsAnimation;

	public tk2dSpriteAnimator animator;
	public AudioClip audioClip;

	public void Init(int actionId, Player actionOrigin, Nation location) {
		base.Init(actionId, actionOrigin, PlayerActionType.SET_COMMAND_CENTER_ACTION);

		this.location = location;

		GameViewController viewController = FindObjectOfType(typeof(GameViewController)) as GameViewController;
		// Decided once at Init; Run uses this stored flag.
		showsAnimation = viewController.IsPlayerLocal(actionOrigin);
	}

	public override void Run() {
		base.Run();

		if (showsAnimation) {
			animator.transform.position = location.TankPosition() + new Vector3(0, 0.03f, -0.1f);
			// Assigning replaces any earlier completion callback on this animator, so only this
			// action's Execute is triggered.
			animator.AnimationCompleted = AnimationCompleteDelegate;
			animator.Play();
			NGUITools.PlaySound(audioClip);
		} else {
			Execute();
		}
	}

	private void AnimationCompleteDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip) {
		Execute();
	}

	protected override void Execute() {
		actionOrigin.CommandCenterLocation = location;
		
		base.Execute();
	}
}
