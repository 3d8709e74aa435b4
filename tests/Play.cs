using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static scene, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game through the example's scene, frames of the stand-in engine and held keys.
/// </summary>
internal static class Play
{
    public const int FramesToRound1 = 300;

    public static void Start()
    {
        UnityEngine.Random.InitState(7);
        Scene.Load();
        Frames(1);
    }

    /// <summary>
    /// Holds the keys for that many frames; each frame first calls before, if given.
    /// </summary>
    public static void Frames(int count, System.Action before = null, params KeyCode[] keys)
    {
        Engine.HeldKeys.Clear();
        Engine.HeldKeys.UnionWith(keys);
        for (var i = 0; i < count; i++)
        {
            before?.Invoke();
            Assert.True(Engine.RunFrame());
        }
    }

    public static void Frames(int count, params KeyCode[] keys) => Frames(count, null, keys);

    public static Ship Player => WeaponTarget.PlayerInstances.Single().GetComponent<Ship>();

    public static Ship[] Enemies => WeaponTarget.EnemyInstances.Select(t => t.GetComponent<Ship>()).ToArray();

    public static Vector3 Forward(Component component) => component.transform.rotation * Vector3.forward;

    public static IEnumerable<string> Labels => Engine.Drawn.Where(d => d.Text != null).Select(d => d.Text);

    public static Drawing Drawn(string texture) => Engine.Drawn.Last(d => d.Texture?.name == texture);

    public static Health Health(Component component) => component.GetComponentInChildren<Health>();

    /// <summary>
    /// Destroys every enemy of the round the way a last bullet would.
    /// </summary>
    public static void ClearRound()
    {
        foreach (var enemy in Object.FindObjectsOfType<Turret>().Cast<Component>().Concat(Enemies))
        {
            Health(enemy).Damage(1000);
        }
        Frames(1);
    }
}
