using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, in the form of the class Unity's input system generates for the Player map.
/// The device that feeds the actions (keyboard, pad, the host or a test) is bound outside this class.
/// </summary>
public class PlokothInput
{
    public class PlayerActions
    {
        public InputAction Pause { get; } = new InputAction("Pause");
        public InputAction Jump { get; } = new InputAction("Jump");
        public InputAction Dash { get; } = new InputAction("Dash");
        public InputAction Platform { get; } = new InputAction("Platform");
        public InputAction StickDirection { get; } = new InputAction("StickDirection");

        public void Enable()
        {
            Pause.Enable();
            Jump.Enable();
            Dash.Enable();
            Platform.Enable();
            StickDirection.Enable();
        }

        public void Disable()
        {
            Pause.Disable();
            Jump.Disable();
            Dash.Disable();
            Platform.Disable();
            StickDirection.Disable();
        }
    }

    public PlayerActions Player { get; } = new PlayerActions();
}
