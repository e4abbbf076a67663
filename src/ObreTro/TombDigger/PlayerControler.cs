/*
 * Turns player input into movement and action calls on PlayerManager. Joystick axes move and turn
 * the player relative to the camera's ground-plane directions. Touches inside TouchZone, or the
 * "Action" button when there are none, become a tap plus long-press start, continue and end calls.
 * Three colour buttons are re-emitted on ButtonStream, and a game pause freezes Update and
 * restarts the long-press timer.
 */
using System.Linq;
using CnControls;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ObreTro.TombDigger
{
    public class PlayerControler : MonoBehaviour
    {
        public enum ButtonColors
        {
            Red,
            Blue,
            Green
        }
        
        [SerializeField] public float MoveSpeed = 4f;
        public bool IsWalking;
        public PlayerManager Player;

        public Camera MainCamera;
        public Image LoadingBar;
        public RectTransform TouchZone;

        public Button RedButton;
        public Button BlueButton;
        public Button GreenButton;
        /// <summary>
        /// Emits one colour per click of the matching button; ShowDanceUI and HideDanceUI only
        /// toggle the buttons' visibility.
        /// </summary>
        public Subject<ButtonColors> ButtonStream = new Subject<ButtonColors>();
        
        /// <summary>
        /// Camera directions flattened onto the ground once in Start, so later camera rotation does
        /// not change the controls.
        /// </summary>
        private Vector3 _forward, _right;
        /// <summary>
        /// Measured in Time.fixedTime, which advances in fixed-step increments.
        /// </summary>
        private float _longPressStart;
        private bool _longPressStarted;
        private bool _gamePaused;
        
        private Animator _animator;
        private GameManager _gameManager;

        private void Start()
        {
            Input.simulateMouseWithTouches = true;

            // Example: camera forward (0, -0.7, 0.7) becomes (0, 0, 0.7), then (0, 0, 1); rotating
            // it 90° about Y gives _right = (1, 0, 0).
            _forward = MainCamera.transform.forward;
            _forward.y = 0;
            _forward = Vector3.Normalize(_forward);

            _right = Quaternion.Euler(new Vector3(0, 90, 0)) * _forward;
            _animator = Player.GetComponent<Animator>();
            
            _gameManager = FindObjectOfType<GameManager>();

            BlueButton.OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(c=> { ButtonStream.OnNext(ButtonColors.Blue);});
            RedButton.OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(c=> { ButtonStream.OnNext(ButtonColors.Red);});
            GreenButton.OnClickAsObservable()
                .TakeUntilDestroy(this)
                .Subscribe(c=> { ButtonStream.OnNext(ButtonColors.Green);});
            
            _gameManager.GamePauseReactive
            .TakeUntilDestroy(this)
            .Subscribe(paused =>
            {
                _gamePaused = paused;
                OnGamePause(paused);
            });
        }
        
        private void Update()
        {
            if (_gamePaused) return;
            MovePlayer();
            // Only touches inside TouchZone count as action presses. Each one is handled in turn,
            // so several touches can trigger several calls in one frame.
            var touches = Input.touches.Where(t =>
                RectTransformUtility.RectangleContainsScreenPoint(TouchZone, t.position)).ToList();

            if (touches.Count > 0)
            {
                touches.ForEach(t =>
                {
                    if (t.phase == TouchPhase.Ended)
                    {
                        LongPressEnded();
                    }
                    else if (t.phase == TouchPhase.Began)
                    {
                        PressBegan();
                    }
                    else if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
                    {
                        LongPressContinue();
                    }
                });
            }
            else
            {
                // The button is used only when no touch is in the zone. Release is checked before
                // press-down and before held, so at most one action call happens per frame.
                var longPressRelease = Input.GetButtonUp("Action");
                var pressBegan = Input.GetButtonDown("Action");
                var longPress = Input.GetButton("Action");

                if (longPressRelease)
                {
                    LongPressEnded();
                }
                else if (pressBegan)
                {
                    PressBegan();
                }
                else if (longPress)
                {
                    LongPressContinue();
                }
            }
        }
        
        private void PressBegan()
        {
            // A tap fires immediately on press and starts the long-press timer, so a held press
            // produces a tap followed by long-press calls.
            _longPressStart = Time.fixedTime;
            Player.SingleTap();
        }

        private void LongPressEnded()
        {
            _longPressStart = 0;
            _longPressStarted = false;
            Player.LongPressEnded();
        }

        private void LongPressContinue()
        {
            // Example: pressed at fixedTime 3.0 and still held at 3.25 gives duration 0.25 > 0.2,
            // so LongPressStarted(0.25) is sent once, then LongPress on every frame while held.
            float duration = Time.fixedTime - _longPressStart;
            if (duration > .2f)
            {
                if (!_longPressStarted)
                {
                    _longPressStarted = true;
                    Player.LongPressStarted(duration);
                }
                Player.LongPress(duration);
            }
        }

        /// <summary>
        /// Restarts the duration count but leaves _longPressStarted set, so LongPressStarted is not
        /// sent again during this hold.
        /// </summary>
        public void ResetLongPress()
        {
            _longPressStart = Time.fixedTime;
        }

        private void MovePlayer()
        {
            var horizontal = CnInputManager.GetAxis("Horizontal");
            var vertical = CnInputManager.GetAxis("Vertical");
            
            var horizontalMovement = _right * MoveSpeed * Time.deltaTime * horizontal;
            var verticalMovement = _forward * MoveSpeed * Time.deltaTime * vertical;

            // The Idle and Walk triggers fire only when the walking flag flips, not on every
            // frame.
            if (horizontalMovement == Vector3.zero && verticalMovement == Vector3.zero)
            {
                if (IsWalking)
                {
                    _animator.SetTrigger("Idle");
                    IsWalking = false;
                }
            }
            else
            {
                var forward = Vector3.Normalize(horizontalMovement + verticalMovement);
                if (!IsWalking)
                {
                    _animator.SetTrigger("Walk");
                    IsWalking = true;
                }

                // The player faces the combined movement direction before being moved.
                Player.transform.forward = forward;
                Player.transform.position += horizontalMovement;
                Player.transform.position += verticalMovement;
            }
        }

        /// <summary>
        /// Runs on both pause and unpause, so time spent paused does not add to a held press.
        /// </summary>
        public void OnGamePause(bool paused)
        {
            _longPressStart = Time.fixedTime;
        }

        public void ShowDanceUI()
        {
            BlueButton.gameObject.SetActive(true);
            RedButton.gameObject.SetActive(true);
            GreenButton.gameObject.SetActive(true);
        }

        public void HideDanceUI()
        {
            BlueButton.gameObject.SetActive(false);
            RedButton.gameObject.SetActive(false);
            GreenButton.gameObject.SetActive(false);
        }
    }
}
