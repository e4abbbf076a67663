/*
 * A grave the player digs open and then fills. In the Normal state, a long press fills progress
 * toward TombDiggingDuration and then opens the tomb. Once Opened, long presses work only while
 * the player carries a Skeleton or a Phantom. Holding past that body's BuryingTime spawns a
 * SkeletonTomb or PhantomTomb in this tomb's place, hands it this tomb's PlayerControler, points
 * the player's interaction at it, and destroys this tomb.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ObreTro.TombDigger
{
    public class Tomb : InteractableBehaviour
    {
        /// <summary>
        /// Normal is the closed grave waiting to be dug, and Opened is the dug grave that accepts a
        /// carried body.
        /// </summary>
        public enum TombStates
        {
            Normal,
            Opened
        }

        public float TombDiggingDuration = 3f;

        public GameObject NormalStateGo;
        public GameObject OpenedStateGo;

        [FormerlySerializedAs("Particle")] public GameObject Particles;

        [FormerlySerializedAs("SkeletonTumbPrefab")]
        public SkeletonTomb SkeletonTombPrefab;

        public PhantomTomb PhantomTombPrefab;

        public TombStates State = TombStates.Normal;

        public override bool CanBeLongPressed()
        {
            // Because && binds tighter than ||, a Normal tomb always qualifies, while an Opened
            // one qualifies only if the carried object has a Skeleton or Phantom component.
            return State == TombStates.Normal || State == TombStates.Opened && PlayerControler.Player.GoBeingCarried &&
                (PlayerControler.Player.GoBeingCarried.GetComponent<Skeleton>() || PlayerControler.Player.GoBeingCarried.GetComponent<Phantom>());
        }

        /// <summary>
        /// Simple presses and carrying are both refused, so long presses are the only interaction.
        /// </summary>
        public override bool CanBePressed()
        {
            return false;
        }

        public override bool CanBeCarried()
        {
            return false;
        }

        public override void SimplePress()
        {
            Debug.Log("pong");
        }

        public override void LongPress(float duration)
        {
            switch (State)
            {
                case TombStates.Normal:
                    base.LongPress(duration);
                    // Progress is the hold duration as a fraction of TombDiggingDuration. With the
                    // default of 3, a 1.5 hold shows 0.5, and the tomb opens only once the
                    // duration is strictly greater than 3.
                    AdvanceProgress(duration / TombDiggingDuration);
                    if (duration > TombDiggingDuration) OpenTomb();
                    break;
                case TombStates.Opened:
                    if (PlayerControler.Player.GoBeingCarried)
                    {
                        var interactableBehaviour = PlayerControler.Player.GoBeingCarried;
                        if (interactableBehaviour.gameObject.GetComponent<Skeleton>())
                        {
                            var skeleton = interactableBehaviour.gameObject.GetComponent<Skeleton>();
                            base.LongPress(duration);
                            // Progress is still scaled by TombDiggingDuration, while completion is
                            // decided by the skeleton's BuryingTime.
                            AdvanceProgress(duration / TombDiggingDuration);
                            if (duration > skeleton.BuryingTime) TurnIntoSkeletonTomb(skeleton);
                        } 
                        else if (interactableBehaviour.gameObject.GetComponent<Phantom>())
                            {
                                var phantom = interactableBehaviour.gameObject.GetComponent<Phantom>();
                                base.LongPress(duration);
                                AdvanceProgress(duration / TombDiggingDuration);
                                if (duration > phantom.BuryingTime) TurnIntoPhantomTomb(phantom);
                            }
                    }

                    break;
            }
        }

        public override void LongPressStarted()
        {
        }

        public void OpenTomb()
        {
            Debug.Log("Open tomb");
            State = TombStates.Opened;
            Instantiate(Particles, transform.position, Quaternion.identity);
            NormalStateGo.SetActive(false);
            OpenedStateGo.SetActive(true);

            PlayerControler.ResetLongPress();
        }

        public void TurnIntoSkeletonTomb(Skeleton skeleton)
        {
            // The replacement is spawned with this tomb's position, rotation and parent, so it
            // takes this tomb's place in the scene.
            var skeletonTomb = Instantiate(SkeletonTombPrefab, transform.position, transform.rotation, transform.parent);
            skeletonTomb.PlayerControler = PlayerControler;
            skeletonTomb.BurySkeleton(skeleton);
            HideProgress();
            // The player's interaction target is moved to the new tomb before this one is
            // destroyed.
            PlayerControler.Player.GoBeingInteractedWith = skeletonTomb;

            Destroy(gameObject);
        }

        public void TurnIntoPhantomTomb(Phantom phantom)
        {
            var phantomTomb = Instantiate(PhantomTombPrefab, transform.position, transform.rotation, transform.parent);
            phantomTomb.PlayerControler = PlayerControler;
            phantomTomb.BuryPhantom(phantom);
            HideProgress();
            PlayerControler.Player.GoBeingInteractedWith = phantomTomb;

            Destroy(gameObject);
        }
    }
}
