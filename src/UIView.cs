/*
 * Base for screens and panels: a view shows or closes through an Animator and an optional
 * animation coroutine, tracking its phase in a ViewState. All views share one static navigation
 * stack; ShowView with a transition type records how the view was opened, and CloseView uses that
 * record to pop the stack the matching way. Subclasses hook in through Initialize before showing,
 * OnDisplay when shown, OnClose when closing starts and DeInitialize when closing ends.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class UIView : MonoBehaviour
{
	[HideInInspector] public RectTransform CacheTransform;
	[HideInInspector] public GameObject CacheGameObject;
	[HideInInspector] public CanvasGroup Group;

	protected Animator ViewAnimator;

	/// <summary>
	/// Static, so every view shares it; ResetNavigationStack replaces it with an empty one.
	/// </summary>
	static protected Stack<UIView> NavigationStack = new Stack<UIView>();

	/// <summary>
	/// ActiveRoutine is the running show or close coroutine and ActiveAnimation the optional
	/// animation it started; both are stopped before a new transition begins.
	/// </summary>
	protected Coroutine ActiveRoutine;
	protected Coroutine ActiveAnimation;

	protected ViewState m_state;
	protected ViewTransitionType TransitionType;

	public delegate IEnumerator AnimationCoroutine(UIView target);

	public static bool HasRoot { get { return NavigationStack.Count > 0; } }
	public ViewState State { get { return m_state; } }
	public bool isTopView { get { return NavigationStack.Peek() == this; } }

	protected virtual void Awake()
	{
		CacheTransform = this.transform as RectTransform;
		CacheGameObject = this.gameObject;
		Group = GetComponent<CanvasGroup>();

		ViewAnimator = GetComponent<Animator>();
		if (ViewAnimator == null)
		{
			ViewAnimator = CacheGameObject.AddComponent<Animator>();
		}
	}

	public static void ResetNavigationStack()
	{
		NavigationStack = new Stack<UIView> ();
	}

	protected virtual void Initialize()
	{
	}
	protected virtual void OnDisplay()
	{
	}
	protected virtual void OnClose()
	{
	}
	protected virtual void DeInitialize()
	{
	}

	/// <summary>
	/// Empties the stack, closing views that are still active and only popping inactive ones, then
	/// makes view the single root and shows it.
	/// </summary>
	protected void PushRoot(UIView view, AnimationCoroutine anim = null)
	{
		while (NavigationStack.Count > 0)
		{
			if (NavigationStack.Peek().gameObject.activeSelf)
			{
				NavigationStack.Pop().Close();
			}
			else
			{
				NavigationStack.Pop();
			}
		}

		NavigationStack.Push(view);
		view.ShowView(anim);
	}

	protected void PopRoot(AnimationCoroutine anim = null)
	{
		while (NavigationStack.Count > 1)
		{
			if (NavigationStack.Peek().gameObject.activeSelf)
			{
				NavigationStack.Pop().Close();
			}
			else
			{
				NavigationStack.Pop();
			}
		}

		NavigationStack.Peek().ShowView(anim);
	}

	protected void PushModal(UIView view, AnimationCoroutine anim = null)
	{
		NavigationStack.Push(view);
		view.ShowView(anim);
	}

	protected void PopModal(AnimationCoroutine anim = null)
	{
		// Pops the top entry, which should be this view, then closes this view with the given
		// animation.
		NavigationStack.Pop();
		Close(anim);
	}

	protected void PushView(UIView view, AnimationCoroutine anim = null)
	{
		NavigationStack.Push(view);
		// Close runs on the calling view, before the pushed view shows; it stays on the stack.
		Close();
		view.ShowView(anim);
	}

	protected void PopView(AnimationCoroutine anim = null)
	{
		NavigationStack.Pop();
		Close(anim);
		if (NavigationStack.Count > 0)
		{
			NavigationStack.Peek().ShowView();
		}
	}

	// ------------------------------------
	// View transitions
	// ------------------------------------

	protected IEnumerator ShowCoroutine(AnimationCoroutine anim)
	{
		if (anim != null)
		{
			ActiveAnimation = StartCoroutine(anim(this));
			yield return ActiveAnimation;
		}

		// When the controller has a ShowView state, waits until the Show trigger has moved the
		// Animator into it, then until one full play, normalizedTime 1, has passed.
		if (ViewAnimator.HasState(0, Animator.StringToHash("Base Layer.ShowView")))
		{
			while (ViewAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.ShowView"))
			{
				yield return 0;
			}
			while (ViewAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
			{
				yield return 0;
			}
		}

		ViewAnimator.SetTrigger("Idle");

		// Call delegate function
		OnDisplay();

		m_state = ViewState.Idle;
	}

	protected IEnumerator CloseCoroutine(AnimationCoroutine anim)
	{
		if (anim != null)
		{
			ActiveAnimation = StartCoroutine(anim(this));
			yield return ActiveAnimation;
		}

		if (ViewAnimator.HasState(0, Animator.StringToHash("Base Layer.CloseView")))
		{
			while (ViewAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.CloseView"))
			{
				yield return 0;
			}
			while (ViewAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
			{
				yield return 0;
			}
		}

		// DeInitialize runs after the close animation, so subclasses hide their GameObject only
		// once it has played.
		ViewAnimator.SetTrigger("Exit");

		// Call delegate function
		DeInitialize();

		m_state = ViewState.Closed;
	}

	protected void Close(AnimationCoroutine anim = null)
	{
		// Hidden and Closing block a second close; a Closed view can start closing again.
		if (m_state == ViewState.Hidden || m_state == ViewState.Closing)
		{
			return;
		}

		m_state = ViewState.Closing;

		OnClose();

		// On an inactive object no coroutine starts, so the state stays Closing and DeInitialize
		// is not called.
		if (gameObject.activeSelf)
		{
			if (ActiveRoutine != null)
			{
				StopCoroutine(ActiveRoutine);
			}
			if (ActiveAnimation != null)
			{
				StopCoroutine(ActiveAnimation);
			}

			ViewAnimator.SetTrigger("Close");
			ActiveRoutine = StartCoroutine(CloseCoroutine(anim));
		}
	}

	public virtual void OnNotificationResult(UINotificationView sender, int option)
	{
	}

	public void ShowView(ViewTransitionType transitionType, AnimationCoroutine anim = null)
	{
		TransitionType = transitionType;

		// Modal stacks on top without closing the view below; Push closes the current top first;
		// Root clears the whole stack; other values only show the view.
		switch (transitionType)
		{
			case ViewTransitionType.Modal:
				PushModal(this, anim);
				break;

			case ViewTransitionType.Push:

				if (NavigationStack.Count > 0)
				{
					NavigationStack.Peek().Close();
				}
				NavigationStack.Push(this);

				ShowView(anim);
				break;

			case ViewTransitionType.Root:
				PushRoot(this, anim);
				break;

			default:
				ShowView(anim);
				break;
		}
	}

	public void ShowView(AnimationCoroutine anim = null)
	{
		if (m_state == ViewState.Showing || m_state == ViewState.Idle)
		{
			return;
		}

		m_state = ViewState.Showing;

		// Initialize runs before the activeSelf check; subclasses that activate their GameObject
		// here let the coroutine start, otherwise the view stays in Showing.
		Initialize();

		if (gameObject.activeSelf)
		{
			if (ActiveRoutine != null)
			{
				StopCoroutine(ActiveRoutine);
			}
			if (ActiveAnimation != null)
			{
				StopCoroutine(ActiveAnimation);
			}

			ViewAnimator.SetTrigger("Show");
			ActiveRoutine = StartCoroutine(ShowCoroutine(anim));
		}
	}

	public void CloseView(AnimationCoroutine anim = null)
	{
		// Uses the type recorded by the last ShowView(transitionType); views shown only through
		// the one-argument overload keep the field's default.
		switch (TransitionType)
		{
			case ViewTransitionType.Modal:
				PopModal(anim);
				break;

			case ViewTransitionType.Push:
				PopView(anim);
				break;

			default:
				Close(anim);
				break;
		}
	}
}
