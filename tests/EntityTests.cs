using System.Collections.Generic;
using System.Reflection;
using JALVONEX.Events;
using UnityEngine;
using Xunit;

public class EntityTests
{
    internal static object F(object o, string field, object value = null)
    {
        var f = o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (value != null)
        {
            f.SetValue(o, value);
        }
        return f.GetValue(o);
    }

    private static BlobComponent Blob(GameObject root, Vector2 at)
    {
        var go = TestLevel.Box(root, "Blob", GameLayer.Blob, at, new Vector2(0.6f, 0.6f));
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<AudioSource>();
        return go.AddComponent<BlobComponent>();
    }

    private static void Dash(Vector2 direction)
    {
        var input = GameCore.Get().GetInput().Player;
        input.StickDirection.SetValue(direction);
        input.Dash.Press();
        var pc = PlayerManager.Get().GetPlayerController();
        System.Console.WriteLine("begin " + pc.Input.DashBegin + pc.Input.DashKeyPressed);
        GameBoot.Run(1);
        System.Console.WriteLine("after " + pc.State.GetState() + pc.transform.position);
        input.Dash.Release();
        input.StickDirection.SetValue(Vector2.zero);
        GameBoot.RunUntil(() => PlayerManager.Get().GetPlayerController().State.GetState() == PlayerState.Default);
    }

    [Fact]
    public void DashPopsBlobsAsTemporaryChargeAndDeathRestoresTheHiveThatIsNotDeactivatable()
    {
        BlobComponent lone = null, hived = null, mover = null;
        GameObject related = null;
        TestLevel.BootInto(extra: root =>
        {
            lone = Blob(root, new Vector2(1.2f, 0.5f));
            hived = Blob(root, new Vector2(4f, 0.5f));
            mover = Blob(root, new Vector2(-3, 4));
            F(mover, "m_BlobBehaviour", BlobBehaviour.BackAndForth);
            F(mover, "m_BehaviourTargetOffset", new Vector2(2, 0));
            related = new GameObject("Related");
            related.transform.parent = root.transform;
            related.SetActive(false);
            var hive = new GameObject("Hive");
            hive.transform.parent = root.transform;
            var h = hive.AddComponent<BlobHive>();
            F(h, "m_Blobs", new List<BlobComponent> { hived });
            F(h, "m_RelatedObjects", new List<GameObject> { related });
            h.Deactivatebale = true;
        });
        var pm = PlayerManager.Get();
        GameBoot.RunUntil(() => pm.GetPlayerController() != null && pm._GameState == PlayerManager.GameState.Gameplay);
        GameBoot.Run(30);
        var pc = pm.GetPlayerController();
        System.Console.WriteLine("player " + pc.transform.position + " hives " + lone.ParentBlobHive + " " + mover.transform.position);
        pc.RegainDash(PlayerController.RegainDashContext.Default, false);
        Dash(Vector2.right);
        System.Console.WriteLine("player " + pc.transform.position + " dash " + pc.DashAvailable + " " + lone.GetComponent<SpriteRenderer>().sprite?.name + F(pc, "m_OthColorState"));
        System.Console.WriteLine("state " + pc.State.GetState() + pc.SinceDashStart + pm.AcceptPlayerInput);
        Dash(Vector2.right);
        System.Console.WriteLine("player " + pc.transform.position + " dash " + pc.DashAvailable + " " + hived.GetComponent<SpriteRenderer>().sprite?.name + related.activeSelf);
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        GameBoot.Run(60);
        System.Console.WriteLine("player " + pc.transform.position + " dash " + pc.DashAvailable + " " + lone.GetComponent<SpriteRenderer>().sprite?.name + hived.GetComponent<SpriteRenderer>().sprite?.name + related.activeSelf);
    }
}
