using System.Collections.Generic;
using JALVONEX.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The player through the booted game on TestLevel: PlayerManager spawns, ticks, kills, respawns and
/// saves it, and runs the states from the menu into gameplay.
/// </summary>
public class PlayerTests
{
    private static PlayerManager Manager => PlayerManager.Get();
    private static PlayerController Player => Manager.GetPlayerController();
    private static Vector2 Position => Player.transform.position;
    private static PlokothInput.PlayerActions Input => GameCore.Get().GetInput().Player;
    private static bool Visible => Player.GetComponentInChildren<SpriteRenderer>().enabled;

    private static void Land()
    {
        GameBoot.RunUntil(() => Player.HasGroundContact && Player.GroundedSince > 2);
    }

    /// <summary>How high a jump held for holdTicks rises above the ground.</summary>
    private static float JumpHeight(int holdTicks)
    {
        float ground = Position.y, top = ground;
        Input.Jump.Press();
        for (int i = 0; i < 90; ++i)
        {
            if (i == holdTicks)
            {
                Input.Jump.Release();
            }
            EngineLoop.Step();
            top = Mathf.Max(top, Position.y);
        }
        Land();
        return top - ground;
    }

    /// <summary>
    /// Dashes with the stick held at stick (x within the walking threshold, so the dash starts from
    /// rest); returns where the dash ended, from where it started.
    /// </summary>
    private static Vector2 Dash(Vector2 stick)
    {
        Input.StickDirection.SetValue(stick);
        Input.Dash.Press();
        GameBoot.RunUntil(() => Player.State.GetState() == PlayerState.Dashing);
        Input.Dash.Release();
        Input.StickDirection.SetValue(Vector2.zero);
        GameBoot.RunUntil(() => Player.State.GetState() == PlayerState.Default);
        GameBoot.Run(1);
        return Position - Player.DashStartPosition;
    }

    [Fact]
    public void StartFromMetaSpawnsThereAndThePlayerRunsJumpsWallJumpsDashesAndPauses()
    {
        GameBoot.Boot(beforeStart: () =>
        {
            TestLevel.Give((int)LevelID.Dark_Fall);
            var start = new GameObject("Level");
            start.SetActive(false);
            start.AddComponent<StartFromMeta>().StartLevelID = LevelID.Dark_Fall;
            start.GetComponent<StartFromMeta>().StartIndex = 1;
            start.SetActive(true);
            Assert.Equal(LevelID.Dark_Fall, GameCore.s_StartFromLevel_Overwrite);
            Assert.Equal(1, GameCore.s_StartFromLevelSpawnPointID_Overwrite);
        });
        GameBoot.RunUntil(() => Player != null);
        Assert.Equal(new Vector2(3, 1), Position);
        Assert.Equal(0, Player.gameObject.scene.buildIndex);
        Assert.Equal(1, Manager.GetCurrentPlayerSpawnPoint().Index);
        Assert.Equal(PlayerManager.GameState.Gameplay, Manager._GameState);
        Assert.True(Manager.AcceptPlayerInput);

        Land();
        Assert.Equal(0.5f, Position.y, 2);
        Assert.True(Player.JumpAvailable);
        float tapped = JumpHeight(1);
        Assert.True(tapped > 0.1f);
        Assert.True(JumpHeight(30) > tapped + 1);

        // The dash snaps the stick to eighths and ends at DashMaxDistance, checked on the position
        // before each step's (deferred) move; ground contact gives it back only while
        // RegainDashOnGroundContact.
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        Assert.False(Player.DashAvailable);
        Manager.RegainDashOnGroundContact = true;
        GameBoot.RunUntil(() => Player.DashAvailable);
        Vector2 dash = Dash(new Vector2(0.3f, 0.9f));
        Assert.Equal(0, dash.x, 3);
        Assert.InRange(dash.y, playerData.DashMaxDistance, playerData.DashMaxDistance + 2 * playerData.DashSpeed);
        Land();
        Assert.True(Player.DashAvailable);
        // The recharge draws its particles to the orb; with less than a step to live one lands on it.
        var particles = new GameObject("Particles").AddComponent<ParticleSystem>();
        particles.SetParticles(new[] { new ParticleSystem.Particle { remainingLifetime = Time.fixedDeltaTime / 4 } });
        Player.ParticleHelper.DoAttractionStep(particles, Vector3.right);
        var attracted = new ParticleSystem.Particle[1];
        particles.GetParticles(attracted);
        Assert.Equal(Vector3.right, attracted[0].position);
        Manager.RegainDashOnGroundContact = false;
        dash = Dash(new Vector2(-0.28f, 0.28f));
        Assert.Equal(-dash.x, dash.y, 3);
        Land();
        GameBoot.Run(10);
        Assert.False(Player.DashAvailable);
        // The shelter and the totem go through the static, which takes or gives the dash at once.
        PlayerManager.SetRegainDashOnGroundContact(true);
        Assert.True(Player.DashAvailable);
        PlayerManager.SetRegainDashOnGroundContact(false);
        Assert.False(Player.DashAvailable);

        // Up against the wall at x 6, a jump pressed again while falling pushes away from it.
        Input.StickDirection.SetValue(Vector2.right);
        GameBoot.RunUntil(() => Player.ContactInfo.ClosestContactRightPosition.HasValue && Player.HasGroundContact);
        JumpHeight(20);
        Input.Jump.Press();
        GameBoot.RunUntil(() => Player.SinceLastGrounded > 10);
        Input.Jump.Release();
        Input.Jump.Press();
        float wallX = Position.x;
        GameBoot.Run(8);
        Assert.Equal(PlayerController.JumpMode.WallJump, Player.CurrentJumpMode);
        Assert.True(Position.x < wallX - 0.5f);
        Input.Jump.Release();

        // Pause stops the ticks and the player with them; pressing it again goes on.
        Input.StickDirection.SetValue(Vector2.left);
        Input.Pause.Press();
        int ticks = GameCore.Get().GetCurrentTickCalls();
        Vector2 paused = Position;
        GameBoot.Run(20);
        Assert.Equal(ticks, GameCore.Get().GetCurrentTickCalls());
        Assert.Equal(paused, Position);
        Input.Pause.Release();
        Input.Pause.Press();
        GameBoot.Run(20);
        Assert.True(GameCore.Get().GetCurrentTickCalls() > ticks);
        Assert.NotEqual(paused, Position);
    }

    [Fact]
    public void SpawnPointsDeathRespawnAndSaveGame()
    {
        var reached = new List<PlayerSpawnPoint>();
        GameCore core = TestLevel.BootInto(extra: root => TestLevel.Box(root, "Kill2", GameLayer.AlwaysKill, new Vector2(4.5f, 0.5f), Vector2.one));
        EventManager.Get().AddListener<SpawnPointReachedEvent>(e => reached.Add(e.SpawnPoint));
        GameBoot.RunUntil(() => Player != null);
        Land();

        // Running right enters spawn point 1 (lit), then the kill box behind it, which hides the player.
        Input.StickDirection.SetValue(Vector2.right);
        GameBoot.RunUntil(() => !Manager.AcceptPlayerInput);
        Input.StickDirection.SetValue(Vector2.zero);
        Assert.False(Visible);
        Assert.Equal(1, Assert.Single(reached).Index);
        Assert.Same(reached[0], Manager.GetCurrentPlayerSpawnPoint());
        Assert.NotNull(reached[0].GetComponentInChildren<ParticleSystem>());
        Assert.True(CameraManager.Get().GetEffectRenderer().enabled);
        GameBoot.RunUntil(() => Manager.AcceptPlayerInput);
        Assert.Equal(3, Position.x, 3);
        Assert.False(CameraManager.Get().GetEffectRenderer().enabled);
        Assert.Equal(1, StatisticManager.Get().GetPlayerDeathCounterTotal());

        // Saved at spawn point 1; after walking back to 0, loading resets the player at 1.
        core.SaveGame();
        Input.StickDirection.SetValue(Vector2.left);
        GameBoot.RunUntil(() => reached.Count == 2);
        Input.StickDirection.SetValue(Vector2.zero);
        Assert.Equal(0, Manager.GetCurrentPlayerSpawnPoint().Index);
        core.LoadGame();
        GameBoot.RunUntil(() => Manager.GetCurrentPlayerSpawnPoint().Index == 1);
        GameBoot.Run(2);
        Assert.Equal(1, Manager.GetCurrentPlayerSpawnPoint().Index);
        Assert.Equal(3, Position.x, 3);
    }

    [Fact]
    public void MenuWaitsForTheConfirmButtonAndTheIntrosEndStartsGameplay()
    {
        MenuHandler menu = null;
        var started = new List<GameplayStartedEvent>();
        GameBoot.Boot(beforeStart: () =>
        {
            TestLevel.Give(2);
            SceneManager.SetSceneContent(1, scene =>
            {
                new GameObject("RootObject");
                var menuObject = new GameObject("Menu");
                menuObject.SetActive(false);
                menu = menuObject.AddComponent<MenuHandler>();
                foreach (var field in typeof(MenuHandler).GetFields())
                {
                    var type = field.FieldType;
                    field.SetValue(menu, typeof(Component).IsAssignableFrom(type) ? new GameObject(field.Name).AddComponent(type)
                        : type == typeof(GameObject) ? new GameObject(field.Name)
                        : type.IsGenericType ? System.Activator.CreateInstance(type) : field.GetValue(menu));
                }
                menuObject.SetActive(true);
            });
            EventManager.Get().AddListener<GameplayStartedEvent>(started.Add);
        });
        GameBoot.RunUntil(() => Player != null);
        GameBoot.Run(60);
        Assert.Equal(PlayerManager.GameState.Menu, Manager._GameState);
        Assert.False(Manager.AcceptPlayerInput);
        Assert.False(Visible);

        menu.CurrentMenuOption = MenuHandler.MenuOption.ArcadeMode;
        menu.StartGameViaConfirmButton();
        GameBoot.RunUntil(() => menu.IntroAnimator.GetBool("startAnimation"));
        Assert.False(menu._StartGameViaConfirmButton);
        Assert.Equal(PlayerManager.GameMode.ArcadeMode, Manager._GameMode);
        Assert.Empty(started);
        Assert.False(Manager.AcceptPlayerInput);

        menu.OnCutSceneFinished();
        Assert.Equal(PlayerManager.GameState.Gameplay, Manager._GameState);
        Assert.True(Manager.AcceptPlayerInput);
        Assert.True(Visible);
        Assert.Single(started);
    }
}
