/*
 * Checks Zabuza's arrival on a stage and his movement: the intro state's timing, invincibility,
 * camera override, hidden model and props, input ending the intro early, climbing a wall by
 * holding jump, jumping against a wall, and sprinting while attacking. Each test builds a fresh
 * stage through ModHost.Stage and then drives the clock, either by seconds with EngineHost.Advance
 * or by fixed steps with Step. It then reads the body's state machine, buffs, motor and model, and
 * the text lines in GameHost.Record. Press holds a button for one step and then waits two more, so
 * the state it asks for is in place before the next assertion.
 */
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza.SkillStates;

namespace ZabuzaMod.Tests
{
    public class ArrivalTests
    {
        /// <summary>
        /// Reads whatever state the machine named "Body" holds at that moment.
        /// </summary>
        private static EntityState Body(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;

        /// <summary>
        /// Record is cleared when a stage starts, so this is true once any line with the prefix has
        /// been logged since then.
        /// </summary>
        private static bool Played(string prefix) => GameHost.Record.Any(line => line.StartsWith(prefix));

        /// <summary>
        /// Counts how many times the model is being hidden: 1 means hidden, 0 means shown.
        /// </summary>
        private static int Hidden(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<CharacterModel>().invisibilityCount;

        // A box of the world layer whose near face is 2 m ahead of the spawn point, its top 4 m up.
        private static void Wall()
        {
            GameObject wall = new GameObject("Wall");
            wall.layer = LayerIndex.world.intVal;
            // The centre at z 2.5 minus half the depth of 1 puts the near face at z 2; the centre
            // at y 2 plus half the height of 4 puts the top at 4.
            wall.transform.position = new Vector3(0f, 2f, 2.5f);
            wall.AddComponent<BoxCollider>().size = new Vector3(6f, 4f, 1f);
        }

        /// <summary>
        /// Step(2) advances 2/60 s, which is two fixed steps.
        /// </summary>
        private static void Step(int steps = 1) => EngineHost.Advance(steps * Time.fixedDeltaTime);

        // Input set in a test dies with its player at the next stage. The player's input reaches the body in the
        // frame's update, so the states read a one-step press on the step after it, and a machine takes a state asked
        // for then on the step after that.
        private static void Press(System.Action<bool> button)
        {
            button(true);
            Step();
            button(false);
            Step(2);
        }

        [Fact]
        public void IntroPlaysInvincibleAndEndsAtFiveEightWithItsPropsGone()
        {
            CharacterBody zabuza = ModHost.Stage(skipIntro: false);
            CameraRigController rig = GameHost.localUser.cameraRigController;
            // The clock readings add up, so each check brackets an event: the slam sound falls
            // between 0.85 and 0.95 s, he is shown by 1.4 s, the intro voice falls between 4.05
            // and 4.15 s, the change to ZabuzaMain falls between 5.75 and 5.85 s, and the tree is
            // gone by 6.7 s.
            EngineHost.Advance(0.85f);
            Assert.IsType<ZabuzaIntro>(Body(zabuza));
            Assert.True(zabuza.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.True(rig.hasOverride);
            Assert.Equal(1, Hidden(zabuza));
            Assert.False(Played("sound Play_ZabuzaSfx_Slam"));
            EngineHost.Advance(0.1f);
            Assert.True(Played("sound Play_ZabuzaSfx_Slam"));
            EngineHost.Advance(0.45f);
            Assert.Equal(0, Hidden(zabuza));
            EngineHost.Advance(2.65f);
            Assert.False(Played("sound Play_Zabuza_Intro"));
            EngineHost.Advance(0.1f);
            Assert.True(Played("sound Play_Zabuza_Intro"));
            EngineHost.Advance(1.6f);
            Assert.IsType<ZabuzaIntro>(Body(zabuza));
            EngineHost.Advance(0.1f);
            Assert.IsType<ZabuzaMain>(Body(zabuza));
            Assert.False(zabuza.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.False(rig.hasOverride);
            // the tree dissolves, the sword is gone at once and his own blade is back at full size
            Assert.False(GameObject.Find("ZabuzaSwordProp(Clone)"));
            Assert.Equal(Vector3.one, zabuza.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("Blade").localScale);
            Assert.True(GameObject.Find("ZabuzaTree(Clone)"));
            EngineHost.Advance(0.85f);
            Assert.False(GameObject.Find("ZabuzaTree(Clone)"));
        }

        [Fact]
        public void IntroIgnoresInputUntilOnePointOneThenEndsOnIt()
        {
            CharacterBody zabuza = ModHost.Stage(skipIntro: false);
            // At 1 s plus Press's three steps (about 1.05 s), the jump still lands in the window
            // where input is ignored. After 0.1 s more the clock is past 1.1 s, so the move press
            // that follows ends the intro.
            EngineHost.Advance(1f);
            Press(GameHost.SetJump);
            Assert.IsType<ZabuzaIntro>(Body(zabuza));
            EngineHost.Advance(0.1f);
            Press(down => GameHost.SetMove(down ? Vector3.right : Vector3.zero));
            Assert.IsType<ZabuzaMain>(Body(zabuza));
            Assert.False(zabuza.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // ended before he appeared, he is shown all the same
            Assert.Equal(0, Hidden(zabuza));
        }

        [Fact]
        public void HoldingJumpAgainstAWallClimbsItAndBoostsOverTheTop()
        {
            CharacterBody zabuza = ModHost.Stage();
            Wall();
            GameHost.SetMove(Vector3.forward);
            // He walks into the wall for 0.3 s before jump is held.
            EngineHost.Advance(0.3f);
            GameHost.SetJump(true);
            EngineHost.Advance(0.25f);
            CharacterMotor motor = zabuza.characterMotor;
            // The expected upward speed, compared to 3 decimal places, is the sprint speed times
            // 1.25.
            float climbSpeed = zabuza.moveSpeed * zabuza.sprintingSpeedMultiplier * 1.25f;
            Assert.False(motor.gravityParameters.CheckShouldUseGravity());
            Assert.Equal(climbSpeed, motor.velocity.y, 3);
            // the climb ends where the chest clears the top: gravity back, a push up and over
            while (!motor.gravityParameters.CheckShouldUseGravity())
            {
                // On every step of the climb his feet stay within the wall's height of 0 to 4.
                Assert.InRange(zabuza.footPosition.y, 0f, 4f);
                Step();
            }
            // The boost is exactly climbSpeed upward plus half his move speed forward, within
            // 0.001.
            Assert.True((new Vector3(0f, climbSpeed, zabuza.moveSpeed * 0.5f) - motor.velocity).magnitude < 0.001f, motor.velocity.ToString());
            EngineHost.Advance(0.3f);
            Assert.InRange(zabuza.footPosition.y, 4f, 6f);
            EngineHost.Advance(0.8f);
            Assert.True(motor.isGrounded);
            // The box spans z 2 to 3, so a z above 3 means he came down past its far face.
            Assert.True(zabuza.footPosition.z > 3f);
        }

        [Fact]
        public void JumpAgainstAWallSpendsNoAirJump()
        {
            // Both passes run the same inputs. Stage gives each pass a fresh scene, so the first
            // wall is gone in the second pass.
            foreach (bool wall in new[] { true, false })
            {
                CharacterBody zabuza = ModHost.Stage();
                if (wall)
                {
                    Wall();
                }
                GameHost.SetMove(Vector3.forward);
                EngineHost.Advance(0.3f);
                Press(GameHost.SetJump);
                Step(5);
                Press(GameHost.SetJump);
                // The first press jumps from the ground and the second comes in the air 5 steps
                // later. Against the wall, that second jump leaves jumpCount at 1; in open air it
                // rises to 2.
                Assert.Equal(wall ? 1 : 2, zabuza.characterMotor.jumpCount);
            }
        }

        [Fact]
        public void SprintWhileAttackingHoldsOnlyWithinSixtyDegreesOfTheAim()
        {
            CharacterBody zabuza = ModHost.Stage();
            GameHost.SetAim(Vector3.forward);
            GameHost.SetSprint(true);
            GameHost.SetSkill(SkillSlot.Primary, true);
            // Moving at 45° to the aim keeps sprint on; at 290, moving at 90° drops it.
            GameHost.SetMove(new Vector3(1f, 0f, 1f).normalized);
            EngineHost.Advance(0.5f);
            Assert.True(zabuza.isSprinting);
            GameHost.SetMove(Vector3.right);
            EngineHost.Advance(0.5f);
            Assert.False(zabuza.isSprinting);
        }
    }
}
