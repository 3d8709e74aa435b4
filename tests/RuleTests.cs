/*
 * Checks the smaller rules the scenarios depend on. The Util helpers are called directly with
 * fixed inputs, while healing, targeting and weapon cooling are checked on the running scene
 * through Play.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void TimeLerpTowardStepsAndLandsOnItsTargetWithoutOvershooting()
    {
        // A frame is 1/30 s, so a speed of 30 moves 1 a frame.
        Assert.Equal(1, Util.TimeLerpToward(0, 10, 30), 4);
        // A step longer than the remaining distance lands exactly on the target, for floats and
        // vectors alike: going from 0 toward -0.5 at 1 a frame stops at -0.5.
        Assert.Equal(-0.5f, Util.TimeLerpToward(0, -0.5f, 30));
        Assert.Equal(new Vector3(0, 0, 0.5f), Util.TimeLerpToward(new Vector3(0, 0, 0), new Vector3(0, 0, 0.5f), 30));
    }

    [Fact]
    public void SelectFromThreeFallsBackToTheDefaultWithBothOrNeitherPressed()
    {
        // With one flag the matching value wins, and with both flags or neither the third value,
        // the default, is chosen.
        Assert.Equal(1, Util.SelectFromThree(1, 2, 3, true, false));
        Assert.Equal(2, Util.SelectFromThree(1, 2, 3, false, true));
        Assert.Equal(3, Util.SelectFromThree(1, 2, 3, true, true));
        Assert.Equal(3, Util.SelectFromThree(1, 2, 3, false, false));
    }

    [Fact]
    public void HealIsCappedAtStartingHealth()
    {
        Play.Start();
        var health = Play.Health(Play.Player);
        health.Damage(3);
        health.Heal(2);
        // Ten less 3 is 7, and healing 2 gives 9. Healing 5 more would reach 14 but stops at
        // StartingHealth.
        Assert.Equal(9, health.CurrentHealth);
        health.Heal(5);
        Assert.Equal(health.StartingHealth, health.CurrentHealth);
    }

    [Fact]
    public void AShipKeepsItsTargetUntilItIsBeyond400()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        Play.ClearRound();
        // After ClearRound, 91 frames are enough for round two's two ships to spawn.
        Play.Frames(91);
        var ship = Play.Player;
        var first = Play.Enemies[0];
        var second = Play.Enemies[1];
        void Place(Ship enemy, float distance) => enemy.transform.position = ship.transform.position + Play.Forward(ship) * distance;

        // Both ships are pinned along the player's heading, so distance alone decides. First at
        // 300 beats second at 600, stays the target at 390 even with second at 100, and is dropped
        // for second at 410.
        Play.Frames(1, () => { Place(first, 300); Place(second, 600); });
        Assert.Equal(first.GetComponent<WeaponTarget>(), ship.Target);
        Play.Frames(1, () => { Place(first, 390); Place(second, 100); });
        Assert.Equal(first.GetComponent<WeaponTarget>(), ship.Target);
        Play.Frames(1, () => { Place(first, 410); Place(second, 100); });
        Assert.Equal(second.GetComponent<WeaponTarget>(), ship.Target);
    }

    [Fact]
    public void AnOverheatedWeaponStaysOverheatedUntilFullyCooled()
    {
        Play.Start();
        // Each call holds Space for one more frame until the Red drawing reaches x 308.
        while (Play.Drawn("Red").Rect.x != 308)
        {
            Play.Frames(1, KeyCode.Space);
        }
        // 2 of the 2.5 s cooldown.
        Play.Frames(60);
        var fired = Object.FindObjectsOfType<Bullet>();
        Play.Frames(5, KeyCode.Space);
        Assert.Empty(Object.FindObjectsOfType<Bullet>().Except(fired));
        // The frames after overheating total 60 + 5 + 12 = 77, past the 75 frames of 2.5 s, so the
        // next shot can fire.
        Play.Frames(12);
        Play.Frames(1, KeyCode.Space);
        Assert.NotEmpty(Object.FindObjectsOfType<Bullet>().Except(fired));
    }
}
