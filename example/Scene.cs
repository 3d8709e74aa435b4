using UnityEngine;

/// <summary>
/// Does the host's part: holds in code what the Unity scene and its prefabs would, laid out as the
/// scripts look them up. Art is a blank placeholder.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Ends any earlier run and starts the game, as loading the scene would.
    /// </summary>
    public static void Load()
    {
        Engine.Reset();
        Object.Instantiate(Build());
    }

    /// <summary>
    /// The GameMode template with every public field set.
    /// </summary>
    public static GameObject Build()
    {
        var explosion = new GameObject("Explosion");
        explosion.AddComponent<DestroyAfter>();
        var spark = new GameObject("Spark");
        spark.AddComponent<DestroyAfter>().Lifetime = 0.5f;

        var bullet = new GameObject("Bullet");
        bullet.AddComponent<Bullet>().CollisionEffect = spark;
        var trigger = bullet.AddComponent<Collider>();
        trigger.radius = 1;
        trigger.isTrigger = true;
        // 2 s at 200 m/s gives the bullets a range of 400, the ships' targeting range.
        bullet.AddComponent<DestroyAfter>().Lifetime = 2;
        Child(bullet, "Muzzle");

        var turret = new GameObject("Turret");
        turret.AddComponent<Turret>().DestructionEffect = explosion;
        turret.AddComponent<Collider>().radius = 5;
        turret.AddComponent<Health>();
        // The turret stands on its back (z is up), so the head sits 3 up its z axis.
        var head = Child(Child(turret, "Neck"), "Head");
        head.transform.localPosition = new Vector3(0, 0, 3);
        // Turret.Update turns the look rotation by Euler(0, 90, 0) * Euler(-90, 0, 0); this turns
        // the bullets back onto the line to the target.
        AddWeapon(head, bullet, false).BulletRotation = new Vector3(0, -90, 0);

        var camera = new GameObject("Camera");
        camera.AddComponent<Camera>().targetTexture = new RenderTexture(320, 240) { name = "View" };
        var chase = camera.AddComponent<ShipCamera>();
        chase.ReticlePrefab = new GameObject("Reticle");
        chase.BackgroundTexture = Blank("Background");

        var game = new GameObject("GameMode");
        var mode = game.AddComponent<GameMode>();
        mode.TextStyle = new GUIStyle();
        mode.PlayerShipPrefab = BuildShip("PlayerShip", true, bullet, explosion);
        mode.EnemyShipPrefab = BuildShip("EnemyShip", false, bullet, explosion);
        mode.TurretPrefab = turret;
        mode.ShipCameraPrefab = camera;
        mode.RedTexture = Blank("Red");
        mode.GreenTexture = Blank("Green");
        mode.LightBlueTexture = Blank("LightBlue");
        mode.DarkBlueTexture = Blank("DarkBlue");
        mode.RadarBackground = Blank("RadarBackground");
        mode.ShipRadarBlip = Blank("ShipBlip");
        mode.TurretRadarBlip = Blank("TurretBlip");
        return game;
    }

    /// <summary>
    /// Child 0 is the model, child 1 the boost sound (Ship.Awake), child 2 the weapon.
    /// </summary>
    private static GameObject BuildShip(string name, bool isPlayer, GameObject bullet, GameObject explosion)
    {
        var ship = new GameObject(name);
        var control = ship.AddComponent<Ship>();
        control.DestructionEffect = explosion;
        if (isPlayer)
        {
            ship.AddComponent<PlayerShipControl>();
        }
        else
        {
            ship.AddComponent<AiShipControl>();
            control.TargetingInterval = 0.5f;
        }
        ship.AddComponent<Rigidbody>();
        ship.AddComponent<WeaponTarget>().IsPlayer = isPlayer;
        var model = Child(ship, "Model");
        model.AddComponent<MeshRenderer>();
        model.AddComponent<Collider>().radius = 5;
        model.AddComponent<Health>();
        Child(ship, "Boost").AddComponent<AudioSource>();
        var weapon = Child(ship, "Weapon");
        weapon.transform.localPosition = new Vector3(0, 0, 2);
        // Weapon.BulletRotation turns forward down; this turns it back along the ship's forward.
        weapon.transform.localRotation = Quaternion.Euler(-90, 0, 0);
        AddWeapon(weapon, bullet, isPlayer);
        return ship;
    }

    private static Weapon AddWeapon(GameObject gameObject, GameObject bullet, bool userControlled)
    {
        var weapon = gameObject.AddComponent<Weapon>();
        weapon.BulletPrefab = bullet;
        weapon.UserControlled = userControlled;
        gameObject.AddComponent<AudioSource>();
        return weapon;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static Texture2D Blank(string name) => new Texture2D(1, 1) { name = name };
}
