// The example host: it does the game's and the player's part around the mod. It loads the built mod through the
// BepInEx stand-in, loads content, starts a run and a stage, spawns Zabuza for the player, then reads commands from
// standard input, one a line, and prints what happens. It holds no game logic of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using KizunaMod;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using ZabuzaMod.Modules;
using ZabuzaMod.Survivors.Zabuza;

public static class Program
{
    /// <summary>
    /// A body's place in this list is its #ID in commands: the player is always #0 after NewRun,
    /// and spawned bodies are appended. A destroyed body keeps its slot, so IDs never shift within
    /// a run.
    /// </summary>
    private static readonly List<CharacterBody> bodies = new List<CharacterBody>();
    /// <summary>
    /// Clones made for body names the catalog lacks, kept by name, so a second spawn under the same
    /// name reuses the first clone; never cleared between runs.
    /// </summary>
    private static readonly Dictionary<string, GameObject> partnerBodies = new Dictionary<string, GameObject>();
    /// <summary>
    /// Kept across runs: only the run command changes it, and every NewRun starts with it.
    /// </summary>
    private static DifficultyIndex difficulty = DifficultyIndex.Normal;
    /// <summary>
    /// Null means Zabuza's body name; set by the run command's optional third word.
    /// </summary>
    private static string survivor;
    /// <summary>
    /// An index into ZabuzaSkins.skins, changed only by the skin command once the skin is unlocked,
    /// and worn again after every new run and select.
    /// </summary>
    private static int skin;
    /// <summary>
    /// The character-select model from the select command; it is dressed only when it carries
    /// Zabuza's skins.
    /// </summary>
    private static GameObject display;

    public static int Main(string[] args)
    {
        // Invariant culture makes every ToString("0.##") print a point, for example 1.5 rather
        // than 1,5, whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The config directory is the first argument, or "config" beside the executable.
        string config = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "config");
        GameHost.Boot();
        // The plugins come from the assembly that defines ZabuzaSurvivor; they load before
        // LoadContent so the mod's provider is registered when content is collected.
        Chainloader.LoadPlugins(typeof(ZabuzaSurvivor).Assembly, config);
        // Subscribed before LoadContent, so lines recorded during loading are printed as well.
        GameHost.Recorded += line =>
        {
            // animations are only recorded calls; the rest is what a player would see or hear
            if (!line.StartsWith("anim "))
            {
                Console.WriteLine("  " + line);
            }
        };
        GameHost.LoadContent();
        // Prints, for example, "hit NAME#0 -> NAME#1 12.5 crit [Generic, Primary, cut] hp
        // 87.5/100"; an attacker without a body prints as "world".
        GlobalEventManager.onServerDamageDealt += report => Console.WriteLine("  hit " + Name(report.attackerBody) + " -> "
            + Name(report.victimBody) + " " + report.damageDealt.ToString("0.##") + (report.damageInfo.crit ? " crit" : "")
            + " [" + Types(report.damageInfo) + "]" + Tag(report.damageInfo)
            + " hp " + report.victim.health.ToString("0.#") + "/" + report.victim.fullHealth.ToString("0.#"));
        // The " by" part appears only when an attacker body exists.
        GlobalEventManager.onCharacterDeathGlobal += report => Console.WriteLine("  death " + Name(report.victimBody)
            + (report.attackerBody ? " by " + Name(report.attackerBody) : ""));
        DamageMeter.Reported += (report, line) => Console.WriteLine("  meter " + line);
        // What a partner mod would hear of the mod's own signals.
        foreach (string key in new[] { "Zabuza.WaterCloneBurst", "Zabuza.ChilledCut" })
        {
            // A foreach variable is new on every pass, so each handler prints the key it was
            // registered for.
            Kizuna.On(key, signal => Console.WriteLine("  signal " + key + " from " + Name(signal.source)
                + (signal.other ? " on " + Name(signal.other) : "") + " at " + signal.point));
        }
        PipHud.Shown += (body, slot, text) => Console.WriteLine("  hud " + Name(body) + " slot " + slot + ": " + text);
        // The survivor catalog is filled only by LoadContent, so this must come after it.
        PrintSurvivor();
        NewRun();
        Console.WriteLine("Commands: help, status, hud, spawn, aim, move, jump, sprint, press, hold, release, key, wait, hurt, wall, run, end, select, skin, language, token, combo, partner, mist, quit");
        string input;
        // Reading stops at the end of input or at quit.
        while ((input = Console.ReadLine()) != null)
        {
            // Runs of spaces collapse, so "press   primary" has two words.
            string[] words = input.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only the first word is checked, so a line starting with "#" is skipped without being
            // echoed, which lets scripts carry remarks.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + input.Trim());
            if (words[0] == "quit")
            {
                break;
            }
            try
            {
                // Bad enum names, unparsable numbers, missing words and unknown bodies are printed
                // as "  ? message" and reading goes on; any other exception leaves Main.
                Run(words);
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("  ? " + e.Message);
            }
        }
        return 0;
    }

    private static void PrintSurvivor()
    {
        // Finds the survivor whose body prefab has the mod's body name, then lists the passive and
        // each slot's variants by their token text in the current language.
        SurvivorDef survivor = SurvivorCatalog.orderedSurvivorDefs.First(def => def.bodyPrefab.name == ZabuzaSurvivor.instance.bodyName);
        Console.WriteLine("Survivor: " + RoR2.Language.GetString(survivor.displayNameToken) + " (" + survivor.bodyPrefab.name + ")");
        SkillLocator locator = survivor.bodyPrefab.GetComponent<SkillLocator>();
        Console.WriteLine("  passive: " + RoR2.Language.GetString(locator.passiveSkill.skillNameToken));
        foreach (GenericSkill skill in survivor.bodyPrefab.GetComponents<GenericSkill>())
        {
            Console.WriteLine("  " + skill.skillName + ": " + string.Join(", ", skill.skillFamily.variants.Select(v => RoR2.Language.GetString(v.skillDef.skillNameToken))));
        }
    }

    private static void NewRun()
    {
        // Old bodies are dropped so the new player becomes #0 again.
        bodies.Clear();
        GameHost.StartRun(difficulty);
        GameHost.BeginStage();
        bodies.Add(GameHost.SpawnPlayer(survivor ?? ZabuzaSurvivor.instance.bodyName));
        // Keeps the chosen skin into the new run; a body that is not Zabuza is left as it is,
        // because of the filter in SkillControllers.
        WearSkin();
        Console.WriteLine(survivor == null
            ? "Zabuza is #0, arriving (his intro takes 6 s). Try: wait 6, spawn CommandoBody Monster ahead 4, press primary, wait 1, status"
            : survivor + " is #0.");
    }

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            case "help":
                Console.WriteLine(Help);
                break;
            case "status":
                Status();
                break;
            case "hud":
                Hud();
                break;
            case "spawn":
                Spawn(w);
                break;
            case "aim":
                Aim(w);
                break;
            case "move":
                // Only the ground direction counts: "move 1,0" walks along +x, and a y given in
                // three numbers is dropped.
                GameHost.SetMove(w[1] == "stop" ? Vector3.zero : Flat(Point(w[1])));
                break;
            case "jump":
                Press(() => GameHost.SetJump(true), () => GameHost.SetJump(false));
                break;
            case "sprint":
                // Any word other than "on" lets go of sprint.
                GameHost.SetSprint(w[1] == "on");
                break;
            case "press":
                Press(() => Button(w[1], true), () => Button(w[1], false));
                break;
            case "hold":
                Button(w[1], true);
                break;
            case "release":
                Button(w[1], false);
                break;
            case "key":
                // Case-insensitive, so "key x" presses KeyCode.X.
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                Press(() => GameHost.SetKey(key, true), () => GameHost.SetKey(key, false));
                break;
            case "wait":
                // Seconds may be fractional, for example "wait 0.5".
                EngineHost.Advance(Number(w[1]));
                break;
            case "hurt":
                CharacterBody hurt = Body(w[1]);
                // "by #ID" makes it a blow of that body (a partner character's), "primary" its primary, "wind" KizunaMod's wind mark.
                int by = Array.IndexOf(w, "by");
                // For example, "hurt #1 50 by #2 primary wind" deals 50 at #1's core as #2's
                // primary, carrying the wind mark. "primary" and "wind" are found anywhere on the
                // line, and the blow has a proc coefficient of 0.
                DamageInfo blow = new DamageInfo { damage = Number(w[2]), position = hurt.corePosition, procCoefficient = 0f,
                    attacker = by > 0 ? Body(w[by + 1]).gameObject : null,
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, w.Contains("primary") ? DamageSource.Primary : DamageSource.NoneSpecified) };
                if (w.Contains("wind"))
                {
                    blow.AddModdedDamageType(KizunaMarks.wind);
                }
                hurt.healthComponent.TakeDamage(blow);
                break;
            case "run":
                difficulty = (DifficultyIndex)Enum.Parse(typeof(DifficultyIndex), w[1], true);
                // Without a third word, the new run goes back to Zabuza.
                survivor = w.Length > 2 ? w[2] : null;
                NewRun();
                break;
            case "end":
                // "win" and "obliterate" each set one flag; any other word, such as "lose", sets
                // neither.
                GameHost.EndRun(w[1] == "win", w[1] == "obliterate");
                NewRun();
                break;
            case "select":
                display = GameHost.ShowCharacterSelect(ZabuzaSurvivor.instance.bodyName);
                WearSkin();
                break;
            case "unselect":
                GameHost.HideCharacterSelect();
                break;
            case "skin":
                // The number is truncated, so "skin 1.7" chooses skin 1.
                Skin((int)Number(w[1]));
                break;
            case "language":
                GameHost.SetLanguage(w[1]);
                break;
            case "token":
                Console.WriteLine("  " + w[1] + " = " + RoR2.Language.GetString(w[1]));
                break;
            case "combo":
                // Zabuza (#0) always starts the combo: the word after the name is the target, and
                // every later word is a partner.
                Console.WriteLine("  combo " + w[1] + (KizunaHost.StartCombo(w[1], Body("0"), w.Skip(3).Select(Body).ToArray(), Body(w[2])) ? " started" : " not started"));
                break;
            case "mist":
                // The second word must be exactly "on" to show; any other word hides.
                Console.WriteLine("  " + ZabuzaMod.Survivors.Zabuza.Components.Passive.ShowMist(w[1], w[2] == "on"));
                break;
            case "partner":
                Partner(w);
                break;
            case "wall":
                Wall(w);
                break;
            default:
                Console.WriteLine("  ? unknown command; try help");
                break;
        }
    }

    private const string Help = @"  status                          every body: place, health, buffs, skills; what enemies see of Zabuza
  spawn BODY TEAM [ahead M] [side M] [at x,y,z] [hp N] [boss]   e.g. spawn CommandoBody Monster ahead 4 hp 500;
                                  an unknown BODY (HakuBody, MinatoBody...) is a plain body under that name
                                  a body with an AI master of its own gets it (ZabuzaBody Player: a bot Zabuza on your side)
  aim #ID | x,y,z | down DEG       aim at a body, a point, or down by degrees along the facing
  move x,z | stop                 walk along a direction
  jump | sprint on|off            one jump press; sprint held or let go
  press|hold|release primary|secondary|utility|special|jump
  hud                             the demon's HUD slot: picture, tint, cooldown, key label, tooltip
  key KEY                         press a keyboard key (the demon key is X)
  wait SECONDS                    let the game run
  hurt #ID AMOUNT [by #ID] [primary] [wind]   the world (or a body's blow) hurts a body
  wall [ahead M] [high H] [wide W]   a wall box across Zabuza's aim (2 m ahead of his feet, 4 high, 6 wide)
  run DIFFICULTY [BODY]           a new run (Easy, Normal, Hard = Monsoon), as Zabuza or as another body (CommandoBody)
  end win|obliterate|lose         end the run (achievements), then a new one
  select | unselect               show Zabuza in character select, or leave it
  skin N                          choose Zabuza's skin (0 default, 1 Kirigakure Uniform once unlocked), worn from now on
  language NAME | token TOKEN     en, es-ES, es-419, ...; print a token
  combo NAME #TARGET #PARTNER...  start a Kizuna combo for Zabuza
  partner check KEY #ID on|off | count KEY #ID N | signal KEY #ID [#OTHER] | react KEY #ID RADIUS   stand in for a partner mod
  partner share KEY | places KEY #ID | published #ID NAME   share a blank effect; read back what the mod gives partner mods
  mist NAMES on|off               show or hide the named parts of every mist cloud (Ground,Banks,Air,Wind,Curls,Haze)";

    // The lobby's loadout offers a skin only once the user has its unlockable; the host has no loadout, so the choice
    // is kept here and worn by the player's Zabuza and the display from now on.
    private static void Skin(int index)
    {
        // An index outside the skins array throws, which the loop prints as "? no skin N".
        SkinDef def = index >= 0 && index < ZabuzaSkins.skins.Length ? ZabuzaSkins.skins[index] : throw new ArgumentException("no skin " + index);
        // A skin without an unlockable is always available; a locked one leaves the current choice
        // unchanged.
        if (def.unlockableDef && !GameHost.localUser.userProfile.HasUnlockable(def.unlockableDef))
        {
            Console.WriteLine("  " + RoR2.Language.GetString(def.nameToken) + " is locked (" + def.unlockableDef.cachedName + ")");
            return;
        }
        skin = index;
        WearSkin();
        foreach (ModelSkinController worn in SkinControllers())
        {
            // Inactive renderers are included, so the listing shows which parts the skin hides as
            // well as which it shows.
            Console.WriteLine("  " + worn.name + " wears " + RoR2.Language.GetString(def.nameToken) + ": " + string.Join(", ",
                worn.GetComponentsInChildren<SkinnedMeshRenderer>(true).Select(part => part.name + (part.gameObject.activeSelf ? " shown" : " hidden"))));
        }
    }

    private static void WearSkin()
    {
        foreach (ModelSkinController worn in SkinControllers())
        {
            // The same index works for both models, since SkinControllers keeps only those whose
            // skins match ZabuzaSkins.skins.
            worn.ApplySkin(skin);
        }
    }

    // Another survivor's model wears skins of its own, so only models carrying Zabuza's are dressed.
    private static IEnumerable<ModelSkinController> SkinControllers()
    {
        CharacterBody player = GameHost.playerBody;
        // Either model may be missing: no player body, or no select screen shown yet. Missing ones
        // are dropped by the filter below.
        ModelSkinController[] controllers = { player ? player.modelLocator.modelTransform.GetComponent<ModelSkinController>() : null,
            display ? display.GetComponent<ModelSkinController>() : null };
        // SequenceEqual compares the skin arrays entry by entry, so a model with skins of its own
        // is skipped.
        return controllers.Where(controller => controller && controller.skins.SequenceEqual(ZabuzaSkins.skins));
    }

    // A press lasts one fixed step, so the game sees the button go down and come up again.
    private static void Press(Action down, Action up)
    {
        down();
        // Holds the button down for exactly one fixed step before releasing it.
        EngineHost.Advance(Time.fixedDeltaTime);
        up();
    }

    private static void Button(string slot, bool down)
    {
        // Jump is not a SkillSlot, so it has its own setter; other names are parsed
        // case-insensitively, and an unknown name throws.
        if (slot == "jump")
        {
            GameHost.SetJump(down);
        }
        else
        {
            GameHost.SetSkill((SkillSlot)Enum.Parse(typeof(SkillSlot), slot, true), down);
        }
    }

    private static void Spawn(string[] w)
    {
        CharacterBody player = Body("0");
        // Spawn words are measured from the player's feet along the flat aim. Facing +z gives
        // right = up × forward = +x.
        Vector3 forward = player ? Flat(player.inputBank.aimDirection).normalized : Vector3.forward;
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        Vector3 place = player ? player.footPosition : Vector3.zero;
        // Zero keeps the prefab's own health.
        float health = 0f;
        // "boss" stands alone: the game's boss flag on the master, which the bosses' rules read.
        bool boss = w.Contains("boss");
        // Removing "boss" leaves the options as word–value pairs starting at index 3.
        w = w.Where(word => word != "boss").ToArray();
        // An unpaired last word is ignored. "at" replaces the place, so later words measure from
        // it: "at 0,0,10 ahead 2" lands at 0,0,12 when facing +z.
        for (int i = 3; i + 1 < w.Length; i += 2)
        {
            switch (w[i])
            {
                case "ahead": place += forward * Number(w[i + 1]); break;
                case "side": place += right * Number(w[i + 1]); break;
                case "at": place = Point(w[i + 1]); break;
                case "hp": health = Number(w[i + 1]); break;
                default: throw new ArgumentException("unknown spawn word " + w[i]);
            }
        }
        // A body the catalog lacks (a partner character such as HakuBody) is the plain body copied under that name,
        // since Kizuna knows partners by their body's name.
        GameObject prefab = BodyCatalog.FindBodyPrefab(w[1]);
        if (!prefab && !partnerBodies.TryGetValue(w[1], out prefab))
        {
            // The copy is cloned from CommandoBody under the requested name and cached for later
            // spawns.
            partnerBodies[w[1]] = prefab = PrefabAPI.InstantiateClone(BodyCatalog.FindBodyPrefab("CommandoBody"), w[1], false);
        }
        CharacterBody body = GameHost.SpawnBody(prefab, (TeamIndex)Enum.Parse(typeof(TeamIndex), w[2], true), place);
        body.master.isBoss = boss;
        if (health > 0f)
        {
            // Zeroing the level bonus makes max health exactly N; stats are recalculated, then
            // health is filled, so "hp 500" gives 500/500.
            body.baseMaxHealth = health;
            body.levelMaxHealth = 0f;
            body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
        }
        bodies.Add(body);
        // The printed #ID is the body's index in the list and is what later commands use.
        Console.WriteLine("  #" + (bodies.Count - 1) + " " + Name(body) + " at " + body.footPosition);
    }

    // A box of the world layer, as the stage's ground is, so it goes with the stage.
    private static void Wall(string[] w)
    {
        CharacterBody player = Body("0");
        Vector3 forward = Flat(player.inputBank.aimDirection).normalized;
        // Each value is in metres, measured from Zabuza's feet along his flat aim.
        float ahead = 2f, high = 4f, wide = 6f;
        for (int i = 1; i + 1 < w.Length; i += 2)
        {
            switch (w[i])
            {
                case "ahead": ahead = Number(w[i + 1]); break;
                case "high": high = Number(w[i + 1]); break;
                case "wide": wide = Number(w[i + 1]); break;
                default: throw new ArgumentException("unknown wall word " + w[i]);
            }
        }
        GameObject wall = new GameObject("Wall");
        wall.layer = LayerIndex.world.intVal;
        // Parented to the stage when there is one, so the wall goes away with the stage.
        wall.transform.SetParent(Stage.instance ? Stage.instance.transform : null, false);
        // The centre sits half the 1 m depth past `ahead` and half the height up. With the
        // defaults, feet at the origin and facing +z, the box spans z 2–3, y 0–4 and x −3–3.
        wall.transform.SetPositionAndRotation(player.footPosition + forward * (ahead + 0.5f) + Vector3.up * (high * 0.5f), Quaternion.LookRotation(forward));
        wall.AddComponent<BoxCollider>().size = new Vector3(wide, high, 1f);
        Console.WriteLine("  wall " + wide + " wide, top at " + (player.footPosition.y + high).ToString("0.##") + ", near face at " + (player.footPosition + forward * ahead));
    }

    private static void Aim(string[] w)
    {
        if (w[1] == "down")
        {
            CharacterBody player = Body("0");
            Vector3 flat = Flat(player.inputBank.aimDirection).normalized;
            // Degrees below level along the facing: 0 is level, 90 straight down, and 30 gives cos
            // 30 forward and sin 30 down, still of unit length.
            float pitch = Number(w[2]) * Mathf.Deg2Rad;
            GameHost.SetAim(flat * Mathf.Cos(pitch) + Vector3.down * Mathf.Sin(pitch));
        }
        else
        {
            // A "#ID" aims at that body's core; otherwise a point, where two numbers mean height
            // 0.
            GameHost.AimAt(w[1].StartsWith("#") ? Body(w[1]).corePosition : Point(w[1]));
        }
    }

    private static void Partner(string[] w)
    {
        switch (w[1])
        {
            case "check": KizunaHost.SetCheck(w[2], Body(w[3]), w[4] == "on"); break;
            // The count is truncated to a whole number.
            case "count": KizunaHost.SetCount(w[2], Body(w[3]), (int)Number(w[4])); break;
            case "react": KizunaHost.React(w[2], Body(w[3]), Number(w[4])); break;
            case "share":
                // a blank effect of the partner mod's, kept as a prefab the mod can spawn
                GameObject plain = new GameObject(w[2]);
                KizunaHost.Share(w[2], plain.InstantiateClone(w[2], false));
                UnityEngine.Object.Destroy(plain);
                break;
            case "places": Console.WriteLine("  " + string.Join(", ", KizunaHost.Places(w[2], Body(w[3])))); break;
            case "published":
                Transform published = KizunaHost.Published(Body(w[2]).gameObject, w[3]);
                // Prints "nothing published" when the lookup gives no transform.
                Console.WriteLine("  " + (published ? published.name + " at " + published.position : "nothing published"));
                break;
            case "signal":
                CharacterBody source = Body(w[3]);
                // The optional fifth word names the other body; the signal is raised at the
                // source's core.
                KizunaHost.Raise(w[2], source, w.Length > 4 ? Body(w[4]) : null, source.corePosition);
                break;
            default: throw new ArgumentException("partner check|count|signal|react|share|places|published");
        }
    }

    // The demon's slot as the HUD draws it, read from the HUD's objects.
    private static void Hud()
    {
        // Inactive objects are searched too, so a hidden slot is found and reported as missing
        // below rather than ignored.
        Transform slot = GameHost.hud ? GameHost.hud.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "ZabuzaKijinSlot") : null;
        if (!slot || !slot.gameObject.activeSelf)
        {
            Console.WriteLine("  no demon slot");
            return;
        }
        UnityEngine.UI.Image picture = slot.Find("IconPanel").GetComponent<UnityEngine.UI.Image>();
        // The slot's height is printed relative to skillIcons[3]: a slot at y 120 over an icon at
        // y 40 prints "80 above the special".
        float special = GameHost.hud.skillIcons[3].transform.localPosition.y;
        RoR2.UI.TooltipProvider tip = slot.GetComponent<RoR2.UI.TooltipProvider>();
        Console.WriteLine("  slot " + (picture.sprite ? picture.sprite.name : "none") + " " + (slot.localPosition.y - special).ToString("0.#")
            + " above the special, tint " + picture.color + ", cooldown \"" + slot.Find("CooldownText").GetComponent<TMPro.TextMeshProUGUI>().text
            + "\", key \"" + slot.Find("SkillKeyText").GetComponent<TMPro.TextMeshProUGUI>().text + "\""
            + (slot.Find("IsReadyPanel").gameObject.activeSelf ? ", ready" : ""));
        // Blank-line paragraph breaks in the tooltip body become " | " to keep it on one line.
        Console.WriteLine("  tooltip " + RoR2.Language.GetString(tip.titleToken) + ": " + tip.overrideBodyText.Replace("\n\n", " | "));
    }

    private static void Status()
    {
        // #0 is treated as Zabuza even when the run uses another survivor.
        CharacterBody zabuza = bodies.Count > 0 ? bodies[0] : null;
        for (int i = 0; i < bodies.Count; i++)
        {
            CharacterBody body = bodies[i];
            // A destroyed body is skipped but keeps its number.
            if (!body)
            {
                continue;
            }
            HealthComponent health = body.healthComponent;
            Console.WriteLine("  #" + i + " " + Name(body) + " " + body.teamComponent.teamIndex + " at " + body.footPosition
                + " hp " + health.health.ToString("0.#") + "/" + health.fullHealth.ToString("0.#")
                + (health.alive ? "" : " dead") + " damage " + body.damage.ToString("0.##")
                + " attack speed " + body.attackSpeed.ToString("0.##") + " move speed " + body.moveSpeed.ToString("0.##"));
            // Scans every buff index and lists each one present as "name xN".
            string buffs = string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount)
                .Where(b => body.GetBuffCount((BuffIndex)b) > 0)
                .Select(b => BuffCatalog.GetBuffDef((BuffIndex)b).name + " x" + body.GetBuffCount((BuffIndex)b)));
            if (buffs.Length > 0)
            {
                Console.WriteLine("     buffs: " + buffs);
            }
            if (body == zabuza)
            {
                foreach (GenericSkill skill in body.GetComponents<GenericSkill>())
                {
                    Console.WriteLine("     " + skill.skillName + ": stock " + skill.stock + "/" + skill.maxStock
                        + ", cooldown " + skill.cooldownRemaining.ToString("0.#") + " s");
                }
            }
            else if (zabuza && body.teamComponent.teamIndex != zabuza.teamComponent.teamIndex)
            {
                // For a body not on #0's team, this shows how visible #0 is to it and whom its AI
                // is targeting.
                BaseAI ai = body.master ? body.master.GetComponent<BaseAI>() : null;
                GameObject target = ai ? ai.currentEnemy.gameObject : null;
                Console.WriteLine("     sees Zabuza: " + zabuza.GetVisibilityLevel(body) + ", targets " + (target ? Name(target.GetComponent<CharacterBody>()) : "nobody"));
            }
        }
    }

    private static CharacterBody Body(string id)
    {
        // Accepts "3" or "#3"; a non-number throws FormatException, and an index past the list or
        // a destroyed body throws ArgumentException.
        int index = int.Parse(id.TrimStart('#'));
        return index < bodies.Count && bodies[index] ? bodies[index] : throw new ArgumentException("no living body #" + index);
    }

    private static string Name(CharacterBody body)
    {
        if (!body)
        {
            return "world";
        }
        int index = bodies.IndexOf(body);
        // Bodies in the list get their "#ID"; others, such as ones the game spawned itself, get
        // just their name.
        return Util.GetBestBodyName(body.gameObject) + (index >= 0 ? "#" + index : "");
    }

    private static string Types(DamageInfo info)
    {
        // The base type and source always come first, then the mod's own damage types by name.
        List<string> types = new List<string> { info.damageType.damageType.ToString(), info.damageType.damageSource.ToString() };
        foreach (var named in new[] { ("cut", ZabuzaDamage.cut), ("water", ZabuzaDamage.water), ("decapitation", ZabuzaDamage.decapitation), ("clone", ZabuzaDamage.clone) })
        {
            if (info.HasModdedDamageType(named.Item2))
            {
                types.Add(named.Item1);
            }
        }
        return string.Join(", ", types);
    }

    private static string Tag(DamageInfo info)
    {
        // The meter's tag function may be unset, and an empty tag adds nothing.
        string tag = DamageMeter.tag?.Invoke(info);
        return string.IsNullOrEmpty(tag) ? "" : " (" + tag + ")";
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static Vector3 Point(string text)
    {
        float[] n = text.Split(',').Select(Number).ToArray();
        // Two numbers mean ground level: "3,4" gives 3,0,4. A single number throws
        // IndexOutOfRangeException, and numbers after the third are ignored.
        return n.Length == 2 ? new Vector3(n[0], 0f, n[1]) : new Vector3(n[0], n[1], n[2]);
    }

    private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
}
