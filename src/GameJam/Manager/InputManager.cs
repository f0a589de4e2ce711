/*
 * Turns the player's input actions into polled properties and a few events. Awake takes the
 * PlayerInput's current action map once, looks up each action by the name of its matching
 * property, and subscribes handlers that store each value. The map is enabled and disabled along
 * with this component. Pause stays true after a press until ResetPause is called, and while it is
 * true, attack presses are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameJam.Manager
{
    public class InputManager : MonoBehaviour
    {
        [SerializeField] private PlayerInput PlayerInput;
        private InputActionMap _currentMap;
        private InputAction _moveAction;
        private InputAction _lookAction;
        private InputAction _runAction;
        private InputAction _attackAction;
        private InputAction _pauseAction;
        private InputAction _interactAction;
        public Vector2 Move { get; private set; }
        public Vector2 Look { get; private set; }
        public bool Run { get; private set; }
        public bool Attack { get; private set; }

        public  bool Pause  { get; private set; }

        public bool Interact {  get; private set; }

        public event Action OnAttackPressed;
        public event Action OnAttackReleased;

        public event Action OnPausePressed;

        private void Awake()
        {
            HideCursor();
            
            // The map is read once here, so the handlers stay bound to this map's actions even if
            // PlayerInput switches maps later.
            _currentMap = PlayerInput.currentActionMap;
            // nameof gives the property name, such as "Move", so the map must contain actions with
            // exactly these names.
            _moveAction = _currentMap.FindAction(nameof(Move));
            _lookAction = _currentMap.FindAction(nameof(Look));
            _runAction = _currentMap.FindAction(nameof(Run));
            _attackAction = _currentMap.FindAction(nameof(Attack));
            _pauseAction = _currentMap.FindAction(nameof(Pause));
            _interactAction = _currentMap.FindAction(nameof(Interact));

            _moveAction.performed += onMove;
            _lookAction.performed += onLook;
            _runAction.performed += onRun;
            _attackAction.performed += onAttack;
            _attackAction.canceled += onAttack;
            // Pause has no canceled handler because it only reacts to presses and keeps its value
            // until ResetPause.
            _pauseAction.performed += onPause;
            _interactAction.performed += OnInteract;

            // Canceled callbacks read the default value, so Move and Look drop back to (0,0) and
            // Run and Interact to false on release.
            _moveAction.canceled += onMove;
            _lookAction.canceled += onLook;
            _runAction.canceled += onRun;
            _interactAction.canceled += OnInteract;
        }
        
        private void HideCursor()
        {
            Cursor.visible = false;
            // Locking the cursor keeps mouse movement flowing into Look without the pointer
            // leaving the window.
            Cursor.lockState = CursorLockMode.Locked;
        }

        private void onMove(InputAction.CallbackContext context) => Move = context.ReadValue<Vector2>();
        private void onLook(InputAction.CallbackContext context)=>Look=context.ReadValue<Vector2>();

        private void onRun(InputAction.CallbackContext context)=> Run=context.ReadValueAsButton();

        private void onAttack(InputAction.CallbackContext context)
        {
            // While Pause is true, a press neither changes Attack nor raises an event; a release
            // still does, so an attack held into the pause does not stay pressed.
            if (!Pause || context.canceled)
            {
                Attack = context.ReadValueAsButton();
                if (context.performed)
                {
                    OnAttackPressed?.Invoke();
                }
                else if (context.canceled)
                {
                    OnAttackReleased?.Invoke();
                }
            }
        }

        private void onPause(InputAction.CallbackContext context)
        {
            if (context.performed) // Only fire on press
            {
                // Pause is only ever set true here, and only ResetPause clears it.
                Pause = true;
                OnPausePressed?.Invoke();
            }
        }

        private void OnInteract(InputAction.CallbackContext context)
        {
            Interact = context.ReadValueAsButton();
        }
                
        /// <summary>
        /// This relies on Awake having already set _currentMap, since Awake runs before OnEnable.
        /// </summary>
        private void OnEnable() => _currentMap.Enable();

        private void OnDisable() => _currentMap.Disable();

        /// <summary>
        /// Clearing Pause lets attack presses update Attack and raise OnAttackPressed again.
        /// </summary>
        public void ResetPause() => Pause = false;
    }
}
