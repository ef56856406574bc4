/*
 * Records the Animator's layer-0 state on disable and replays it at the saved normalized time on
 * re-enable, so the animation resumes instead of restarting.
 */
using UnityEngine;

public class AnimatorStateKeeper : MonoBehaviour
{
	public AnimatorStateInfo animatorStateInfo;
	private Animator animator;
	private bool saved;

	private void Start()
	{
		animator = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		if (saved && animator != null)
		{
			animator.Play(animatorStateInfo.shortNameHash, 0, animatorStateInfo.normalizedTime);
		}
	}

	private void OnDisable()
	{
		if (animator != null)
		{
			animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			saved = true;
		}
	}
}
