/*
 * Base for objects the player can press, long-press or carry, plus a carryable gift. Start fills
 * the controller and game manager references that every other member uses, so it must run before
 * any press. Long-press progress is drawn on the controller's shared loading bar: AdvanceProgress
 * shows and positions it, and HideProgress clears it. A gift is picked up on a simple press and
 * destroys itself when morning comes.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace ObreTro.TombDigger
{
    public abstract class InteractableBehaviour : MonoBehaviour
    {
        public PlayerControler PlayerControler;
        protected GameManager GameManager;

        public abstract void SimplePress();

        public abstract bool CanBeLongPressed();
        public abstract bool CanBePressed();
        public abstract bool CanBeCarried();

        public virtual void Start()
        {
            PlayerControler = FindObjectOfType<PlayerControler>();
            GameManager = FindObjectOfType<GameManager>();
        }
        /// <summary>
        /// duration is the time held so far; subclasses divide it by their own thresholds to get
        /// the bar's fill.
        /// </summary>
        public virtual void LongPress(float duration)
        {
            // Call this each frame while it's longpressed
            if (!CanBeLongPressed())
            {
                LongPressEnded();
            }
        }

        public abstract void LongPressStarted();
        public virtual void LongPressEnded()
        {
            HideProgress();
        }

        protected void HideProgress()
        {
            // Zeroing the fill first may briefly activate the bar, but the next line deactivates
            // it, so the bar always ends hidden and empty.
            AdvanceProgress(0);
            PlayerControler.LoadingBar.gameObject.SetActive(false);
        }
        protected void AdvanceProgress(float progress)
        {
            // The bar is placed only when it first appears, at this object's screen position, so
            // it stays put while the press goes on; fillAmount is a 0–1 fraction, e.g. 1.5 s held
            // of a 3 s threshold gives 0.5.
            if (!PlayerControler.LoadingBar.gameObject.activeInHierarchy)
            {
                PlayerControler.LoadingBar.gameObject.SetActive(true);
                PlayerControler.LoadingBar.transform.position = PlayerControler.MainCamera.WorldToScreenPoint(transform.position);
            }
            
            PlayerControler.LoadingBar.fillAmount = progress;
        }
    }

    public class Gift : InteractableBehaviour
    {
        public GameObject FloatingParticle;

        public Sequence FloatSequence;

        public override void Start()
        {
            base.Start();

            // Only a change to Morning destroys the gift; TakeUntilDestroy ends the subscription
            // together with the object.
            GameManager.TimeOfDayReactive.TakeUntilDestroy(this).Where(t => t == GameManager.TimesOfDay.Morning).Subscribe(t => Destroy(gameObject));
        }

        public override void SimplePress()
        {
            if (CanBeCarried())
            {
                PlayerControler.Player.CarryObject(this);
                StopFloating();
            }
        }
        public override bool CanBeLongPressed()
        {
            return false;
        }
        public override bool CanBePressed()
        {
            return true;
        }
        public override bool CanBeCarried()
        {
            return true;
        }
        public override void LongPressStarted()
        {
        }

        public void Float()
        {
            FloatingParticle.gameObject.SetActive(true);
            // Starts from y = 1 and yoyos up 0.5 over one second without end, so the gift bobs
            // between 1 and 1.5 until StopFloating kills the sequence and drops it to 0.5.
            transform.position = new Vector3(transform.position.x, 1f, transform.position.z);
            FloatSequence = DOTween.Sequence().Append(transform.DOMove(transform.position + new Vector3(0,0.5f,0), 1)).SetLoops(-1, LoopType.Yoyo);
        }
        public void StopFloating()
        {
            FloatSequence.Kill();
            transform.position = new Vector3(transform.position.x, .5f, transform.position.z);
            FloatingParticle.gameObject.SetActive(false);
        }

    }

}
