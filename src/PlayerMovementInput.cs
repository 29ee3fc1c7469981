/*
 * Turns the generated input actions into pressed flags, one-shot Begin/End edge flags and a stick
 * vector. Enable subscribes the handlers to the started, performed and canceled callbacks and
 * enables the actions; Disable undoes both and drops the cached stick action. The handlers find
 * edges by comparing the new pressed value with the stored one. Edge flags stay set until Reset
 * clears them, so consumers must read them before Reset. Poll refreshes the stick and needs Enable
 * to have run.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class PlayerMovementInput
{
    [SerializeField] public Vector2 m_StickDirection; 
    public Vector2 StickDirection { get { return m_StickDirection; } private set { m_StickDirection = value; } }
    
    [SerializeField] bool m_JumpBegin;
    public bool JumpBegin { get { return m_JumpBegin; } private set { m_JumpBegin = value; } }

    [SerializeField] bool m_JumpKeyPressed;
    public bool JumpKeyPressed { get { return m_JumpKeyPressed; } private set { m_JumpKeyPressed = value; } }

    [SerializeField] public bool m_JumpEnd;
    public bool JumpEnd { get { return m_JumpEnd; } private set { m_JumpEnd = value; } }


    [SerializeField] bool m_DashBegin;
    public bool DashBegin { get { return m_DashBegin; } private set { m_DashBegin = value; } }

    [SerializeField] bool m_DashKeyPressed;
    public bool DashKeyPressed { get { return m_DashKeyPressed; } private set { m_DashKeyPressed = value; } }

    [SerializeField] public bool m_DashEnd;
    public bool DashEnd { get { return m_DashEnd; } private set { m_DashEnd = value; } }

    [SerializeField] public bool m_CreatePlatformKeyPressed;
    public bool CreatePlatformKeyPressed { get { return m_CreatePlatformKeyPressed; } private set { m_CreatePlatformKeyPressed = value; } }

    /// <summary>
    /// Set by Enable and cleared by Disable; Poll reads it, so Poll is valid only between those two
    /// calls.
    /// </summary>
    InputAction m_StickDirectionAction;

    public void Enable(PlokothInput gameInput)
    {
        gameInput.Player.Jump.started += HandleJump;
        gameInput.Player.Dash.started += HandleDash;
        gameInput.Player.Platform.started += HandlePlattform;
        // The platform handler only stores the current pressed value, so a performed callback
        // after started just writes the same value again.
        gameInput.Player.Platform.performed += HandlePlattform;

        gameInput.Player.Jump.canceled += HandleJump;
        gameInput.Player.Dash.canceled += HandleDash;
        gameInput.Player.Platform.canceled += HandlePlattform;

        gameInput.Player.Jump.Enable();
        gameInput.Player.Dash.Enable();
        gameInput.Player.Platform.Enable();

        m_StickDirectionAction = gameInput.Player.StickDirection;
        gameInput.Player.StickDirection.Enable();   
    }

    public void Disable(PlokothInput gameInput)
    {
        gameInput.Player.Jump.started -= HandleJump;
        gameInput.Player.Dash.started -= HandleDash;
        gameInput.Player.Platform.started -= HandlePlattform;
        gameInput.Player.Platform.performed -= HandlePlattform;

        gameInput.Player.Jump.canceled -= HandleJump;
        gameInput.Player.Dash.canceled -= HandleDash;
        gameInput.Player.Platform.canceled -= HandlePlattform;
        
        gameInput.Player.Jump.Disable();
        gameInput.Player.Dash.Disable();
        gameInput.Player.Platform.Disable();

        m_StickDirectionAction = null;
        gameInput.Player.StickDirection.Disable();
    }

    /// <summary>
    /// Clears only the edge flags; the pressed flags and the stick direction persist, so a held key
    /// still reads as pressed after Reset.
    /// </summary>
    public void Reset()
    {
        JumpBegin = false;
        JumpEnd = false;
        DashBegin = false;
        DashEnd = false;
    }

    public void Poll()
    {
        StickDirection = m_StickDirectionAction.ReadValue<Vector2>();
    }
   
    /// <summary>
    /// Text rows sit 20 pixels apart at y 25, 45, 65 and 85. The return value 105 is the next free
    /// row (85 + 20). Green marks a Begin edge, red an End edge, white otherwise.
    /// </summary>
    public int DebugDraw()
    {
        var playerManager = PlayerManager.Get();
        var fontSize = 11;
        DebugDrawingInterface.DrawPersistentSSText("Jump: " + JumpKeyPressed.ToString(), 5 * Vector2.right + 25 * Vector2.up, JumpBegin ? Color.green : JumpEnd ? Color.red : Color.white, playerManager.GetDebugDrawTickCountForPlayer(), fontSize);
        DebugDrawingInterface.DrawPersistentSSText("Dash: " + DashKeyPressed.ToString(), 5 * Vector2.right + 45 * Vector2.up, DashBegin ? Color.green : DashEnd ? Color.red : Color.white, playerManager.GetDebugDrawTickCountForPlayer(), fontSize);
        DebugDrawingInterface.DrawPersistentSSText("Plat: " + CreatePlatformKeyPressed.ToString(), 5 * Vector2.right + 65 * Vector2.up, Color.white, playerManager.GetDebugDrawTickCountForPlayer(), fontSize);
        DebugDrawingInterface.DrawPersistentSSText("SDir: " + StickDirection.ToString(), 5 * Vector2.right + 85 * Vector2.up, Color.white, playerManager.GetDebugDrawTickCountForPlayer(), fontSize);

        return 105;
    }

    private void HandleJump(InputAction.CallbackContext context)
    {
        // Any value above 0 counts as pressed; a canceled callback normally reads 0 and gives
        // false.
        var triggered = context.ReadValue<float>() > 0;
        // Example: from released, started with 1 gives Begin true, End false, pressed true; a
        // later canceled with 0 gives Begin false, End true, pressed false. A press and release
        // before Reset therefore leave only End set.
        JumpBegin = triggered && !JumpKeyPressed;
        JumpEnd = !triggered && JumpKeyPressed;
        JumpKeyPressed = triggered;
    }

    private void HandleDash(InputAction.CallbackContext context)
    {
        var triggered = context.ReadValue<float>() > 0;
        // Same edge logic as jump: Begin only on a released-to-pressed change, End only on a
        // pressed-to-released change.
        DashBegin = triggered && !DashKeyPressed; 
        DashEnd = !triggered && DashKeyPressed;
        DashKeyPressed = triggered;
    }

    private void HandlePlattform(InputAction.CallbackContext context)
    {
        // Platform keeps no edge flags, only the current pressed state.
        var triggered = context.ReadValue<float>() > 0;
        CreatePlatformKeyPressed = triggered;
    }
}
