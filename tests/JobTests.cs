/*
 * Runs the whole game one scenario at a time through Play. Each test reseeds and reloads the scene
 * with Play.Start, advances frames with keys held, and sometimes moves ships before every frame to
 * set up a position. It then checks transforms, the components found in the scene, and the labels
 * and textures that GUI recorded. Play.Frames clears the held keys on every call, so a key is held
 * only during the call that names it. Frames turn into seconds at 30 a second, so FramesToRound1
 * of 300 is ten seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each of the game's jobs.
/// </summary>
public class JobTests
{
    [Fact]
    public void TitleShowsThenRoundOneStartsAfterTenSeconds()
    {
        Play.Start();
        Assert.Contains("Controls: WASD, Up, Down, Spacebar", Play.Labels);
        // Start already ran one frame, so this call ends on frame 299 with the title still up.
        // Frame 300 draws only the round label, and frame 301 is the first with spawned enemies.
        Play.Frames(Play.FramesToRound1 - 2);
        Assert.Contains("Rouge Squad Run", Play.Labels);

        Play.Frames(1);
        // The counts match the label: two turrets and one enemy ship make the three enemies.
        Assert.Equal(new[] { "Round: 1     Enemies: 3" }, Play.Labels);
        Play.Frames(1);
        Assert.Equal(2, Object.FindObjectsOfType<Turret>().Length);
        Assert.Single(Play.Enemies);
    }

    [Fact]
    public void KeysFlyTheShipAndTheCameraFollowsBehind()
    {
        Play.Start();
        var ship = Play.Player;
        // A turns the heading toward negative x. D is checked afterwards through a positive turn
        // speed rather than through the heading.
        Play.Frames(30, KeyCode.A);
        Assert.True(Play.Forward(ship).x < -0.1f);
        Play.Frames(30, KeyCode.D);
        Assert.True(ship.CurrentTurnSpeed > 0);

        // S raises the ship and W lowers it, each by more than 5 units over the frames it is held.
        var height = ship.transform.position.y;
        Play.Frames(30, KeyCode.S);
        Assert.True(ship.transform.position.y > height + 5);
        height = ship.transform.position.y;
        Play.Frames(60, KeyCode.W);
        Assert.True(ship.transform.position.y < height - 5);

        // Sixty frames are enough for the speed to reach its limit exactly, since the assertions
        // use exact equality with MaxSpeed and MinSpeed.
        Play.Frames(60, KeyCode.UpArrow);
        Assert.Equal(Ship.MaxSpeed, ship.CurrentVelocity);
        Play.Frames(60, KeyCode.DownArrow);
        Assert.Equal(Ship.MinSpeed, ship.CurrentVelocity);

        // The camera is behind and above the ship: the vector from camera to ship reaches more
        // than 10 units along the ship's heading and points downward.
        var fromCamera = ship.transform.position - Camera.main.transform.position;
        Assert.True(Vector3.Dot(fromCamera, Play.Forward(ship)) > 10);
        Assert.True(fromCamera.y < 0);
    }

    [Fact]
    public void SpaceFiresAlongTheShipUntilTheWeaponOverheats()
    {
        Play.Start();
        var ship = Play.Player;
        // The DarkBlue bar's height before any shot is the baseline, and one shot shortens it.
        var fullHeat = Play.Drawn("DarkBlue").Rect.height;
        Play.Frames(1, KeyCode.Space);
        // One frame of Space makes exactly one bullet. Two key-free frames later, its movement
        // lines up with the ship's heading to a cosine above 0.99.
        var bullet = Object.FindObjectsOfType<Bullet>().Single();
        var start = bullet.transform.position;
        Play.Frames(2);
        Assert.True(Vector3.Dot((bullet.transform.position - start).normalized, Play.Forward(ship)) > 0.99f);
        Assert.True(Play.Drawn("DarkBlue").Rect.height < fullHeat);

        // After 90 held frames the Red drawing sits at x 308. The bullets existing at that point
        // are snapshotted, so the next ten frames of Space are shown to add none.
        Play.Frames(90, KeyCode.Space);
        Assert.Equal(308, Play.Drawn("Red").Rect.x);
        var fired = Object.FindObjectsOfType<Bullet>();
        Play.Frames(10, KeyCode.Space);
        Assert.Empty(Object.FindObjectsOfType<Bullet>().Except(fired));
    }

    [Fact]
    public void BulletsTakeHealthAndTheLastDestroysWithAnEffect()
    {
        Play.Start();
        var ship = Play.Player;
        Play.Frames(30, KeyCode.Space);
        // Thirty frames of firing before round one leave the player at its full 10, so its own
        // bullets do not cost it health.
        Assert.Equal(10, Play.Health(ship).CurrentHealth);

        Play.Frames(Play.FramesToRound1);
        var enemy = Play.Enemies.Single();
        // Ahead pins the enemy 30 units in front of the ship before every frame, so the bullet's
        // straight path meets it whatever the enemy would do.
        void Ahead() => enemy.transform.position = ship.transform.position + Play.Forward(ship) * 30;
        Play.Frames(1, Ahead, KeyCode.Space);
        var bullet = Object.FindObjectsOfType<Bullet>().Single();
        Play.Frames(6, Ahead);
        // Six frames later the bullet is gone and the enemy has gone from 10 to 9.
        Assert.True(bullet == null);
        Assert.Equal(9, Play.Health(enemy).CurrentHealth);

        Play.Frames(60, () =>
        {
            // The null check stops the pinning once the enemy has been destroyed.
            if (enemy != null)
            {
                Ahead();
            }
        }, KeyCode.Space);
        Assert.True(enemy == null);
        // The explosion is picked out by its clone name and must be gone within 90 frames, which
        // is three seconds.
        var explosion = Object.FindObjectsOfType<DestroyAfter>().Single(e => e.name == "Explosion(Clone)");
        Play.Frames(90);
        Assert.True(explosion == null);
    }

    [Fact]
    public void ClearingARoundBringsTheNextWithFullHealth()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        // Damage taken before the clear shows that the next round restores the full 10.
        Play.Health(Play.Player).Damage(3);
        Play.ClearRound();
        Assert.Equal(10, Play.Health(Play.Player).CurrentHealth);
        Play.Frames(1);
        Assert.Equal(new[] { "Round 2" }, Play.Labels);

        // This is TimeBetweenRounds in frames, less one, so the HUD label shows one frame before
        // round two spawns three turrets and two ships, five in all.
        Play.Frames((int)(GameMode.TimeBetweenRounds * 30) - 1);
        Assert.Equal(new[] { "Round: 2     Enemies: 5" }, Play.Labels);
        Play.Frames(1);
        Assert.Equal(3, Object.FindObjectsOfType<Turret>().Length);
        Assert.Equal(2, Play.Enemies.Length);
    }

    [Fact]
    public void EnemyShipsChaseAndShootThePlayerAndFlyHomeWhenFar()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        var ship = Play.Player;
        var enemy = Play.Enemies.Single();
        var weapon = enemy.GetComponentInChildren<Weapon>();
        // Held 200 units away on the player's negative-x side, the enemy turns. Then the player is
        // kept 100 units straight along the enemy's heading, and within two frames the enemy's
        // weapon fires.
        Play.Frames(30, () => enemy.transform.position = ship.transform.position - new Vector3(200, 0, 0));
        Assert.True(enemy.CurrentTurnSpeed > 0);
        Play.Frames(2, () => enemy.transform.position = ship.transform.position - Play.Forward(enemy) * 100);
        Assert.True(weapon.Firing);

        var home = new Vector3(0, 200, 0);
        // Moved to x 1500 at height 200 and left alone for five seconds, the enemy must face the
        // point (0, 200, 0) to a cosine above 0.9.
        enemy.transform.position = new Vector3(1500, 200, 0);
        Play.Frames(150);
        Assert.True(Vector3.Dot(Play.Forward(enemy), (home - enemy.transform.position).normalized) > 0.9f);
    }

    [Fact]
    public void AnEnemyShipSpeedsTowardAFarTargetAheadOnItsLeft()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        var ship = Play.Player;
        var enemy = Play.Enemies.Single();
        // The player 300 away, 30 degrees left of the enemy's heading.
        Play.Frames(30, () => enemy.transform.position = ship.transform.position - Quaternion.Euler(0, -30, 0) * Play.Forward(enemy) * 300);
        // The enemy either presses left or is already turning left, which is a negative turn
        // speed.
        Assert.True(enemy.LeftPressed || enemy.CurrentTurnSpeed < 0);
        Assert.True(enemy.ForwardPressed);
    }

    [Fact]
    public void TurretsFireOnlyAtAPlayerWithinRange()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        var turret = Object.FindObjectsOfType<Turret>().First();
        var weapon = turret.GetComponentInChildren<Weapon>();
        var fired = false;
        // Hover puts the player straight above the turret and heals it every frame so it lives
        // through 600 frames. fired latches true on any frame in which the weapon fires, so the
        // turret's range lies between 150 and 250.
        void Hover(float height)
        {
            Play.Player.transform.position = turret.transform.position + new Vector3(0, height, 0);
            Play.Health(Play.Player).Heal(10);
            fired |= weapon.Firing;
        }

        Play.Frames(600, () => Hover(250));
        Assert.False(fired);
        Play.Frames(600, () => Hover(150));
        Assert.True(fired);
    }

    [Fact]
    public void ALostShipCountsDownAndRespawns()
    {
        Play.Start();
        var lost = Play.Player;
        Play.Health(lost).Damage(10);
        // counted is lazy: its frames run only when ToArray enumerates it inside the assertion.
        // That gives five labels, one every 30 frames, counting 5 down to 1.
        var counted = Enumerable.Range(0, 5).Select(_ =>
        {
            Play.Frames(30);
            return Play.Labels.Single();
        });
        Assert.Equal(new[] { "5", "4", "3", "2", "1" }, counted.ToArray());
        // Two more frames and the lost ship is destroyed and a different ship is the player.
        Play.Frames(2);
        Assert.True(lost == null);
        Assert.NotEqual(lost, Play.Player);
    }

    [Fact]
    public void HudShowsHealthAndRadarBlips()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        var ship = Play.Player;
        // Four damage out of 10 leaves 60 percent, so the green bar should be 0.6 of the red bar's
        // width, to three decimals.
        Play.Health(ship).Damage(4);
        var enemy = Play.Enemies.Single();
        // Turned away from the world's axes, then held steady so the heading is settled.
        Play.Frames(20, KeyCode.A);
        Play.Frames(30, () => enemy.transform.position = ship.transform.position + Play.Forward(ship) * 100);
        Assert.True(Play.Forward(ship).x < -0.5f);
        Assert.Equal(Play.Drawn("Red").Rect.width * 0.6f, Play.Drawn("Green").Rect.width, 3);
        // 100 units of the radar's 200 is 8 pixels up from its centre at (20, 220).
        var blip = Play.Drawn("ShipBlip").Rect;
        // Precision 0 compares to the nearest whole pixel.
        Assert.Equal(19, blip.x, 0);
        Assert.Equal(211, blip.y, 0);
    }

    [Fact]
    public void EscapeEndsTheGameWithoutSpawningAnything()
    {
        Play.Start();
        Play.Frames(Play.FramesToRound1);
        // Play.Frames cannot be used here because it asserts that RunFrame returns true. With
        // Escape held, RunFrame returns false twice, and no component is left, so nothing spawned.
        Engine.HeldKeys.Add(KeyCode.Escape);
        Assert.False(Engine.RunFrame());
        Assert.False(Engine.RunFrame());
        Assert.Empty(Object.FindObjectsOfType<Component>());
    }
}
