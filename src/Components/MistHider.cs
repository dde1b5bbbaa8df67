using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using ZabuzaMod.Survivors.Zabuza.Bonds;

namespace ZabuzaMod.Survivors.Zabuza.Components
{
	// === Being hidden, and who stops seeing him ===
	//
	// The zone says where it is, and this says what's standing in it: while
	// the owner's feet are in one of his clouds he is hidden, and enemies
	// tracking him lose him.
	public class MistHider : MonoBehaviour
	{
		// How often enemies tracking him are checked while he's hidden.
		private const float forgetGap = 0.5f;

		// Whether a hit from inside the cloud counts as a silent kill. Each
		// victim counts once per cloud; with the Kijin buff or a blinded
		// victim it counts again after three seconds.
		public bool SilentKill(HealthComponent victim)
		{
			if (!current || !victim) return false;
			bool demon = body.HasBuff(ZabuzaBuffs.kijinBuff);
			bool blinded = ZabuzaKizuna.BlindedByTaka(body, victim.body);
			if (cut.TryGetValue(victim, out var done))
			{
				// With Kijin or a blinded victim the repeat rule is a three second cooldown across
				// clouds; otherwise a victim counts again only in a different cloud.
				if (demon || blinded ? Time.fixedTime - done.time < ZabuzaStaticValues.kijinSilentKillRefresh : done.zone == current) return false;
			}
			cut[victim] = (current, Time.fixedTime);
			// Above 256 entries, dead or destroyed victims are dropped; live ones stay however
			// many there are.
			if (cut.Count > 256) Prune();
			return true;
		}

		private readonly Dictionary<HealthComponent, (MistZone zone, float time)> cut = new Dictionary<HealthComponent, (MistZone, float)>();

		private void Prune()
		{
			var gone = new List<HealthComponent>();
			foreach (var pair in cut)
			{
				if (!pair.Key || !pair.Key.alive) gone.Add(pair.Key);
			}
			foreach (var key in gone) cut.Remove(key);
		}

		public static void LoseFarEnemies(CharacterBody body)
		{
			if (!body || !body.teamComponent) return;
			var owner = body.gameObject;
			// Squared distance for 10 units; closer enemies keep tracking unless blinded.
			float near = ZabuzaStaticValues.hiddenRange * ZabuzaStaticValues.hiddenRange;
			foreach (var master in CharacterMaster.readOnlyInstancesList)
			{
				if (!master || master.teamIndex == body.teamComponent.teamIndex) continue;
				var ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
				if (!ai || ai.currentEnemy == null || ai.currentEnemy.gameObject != owner) continue;
				// An enemy tracking him loses him unless it is close, or it is
				// blinded.
				var target = master.GetBody();
				if (!target) continue;
				if ((target.corePosition - body.corePosition).sqrMagnitude > near
					|| ZabuzaKizuna.BlindedByTaka(body, target))
				{
					// Only AIs whose current enemy is his body are reset; teammates are skipped by
					// team.
					ai.currentEnemy.Reset();
				}
			}
		}

		private void Awake()
		{
			body = GetComponent<CharacterBody>();
		}

		private void FixedUpdate()
		{
			// Buffs and AI targets are changed on the server only.
			if (!NetworkServer.active || !body) return;
			// The test is at his feet.
			current = MistZone.Holding(gameObject, body.footPosition);
			// A dead body loses the hidden buff even while standing in a cloud.
			bool holding = current && body.healthComponent && body.healthComponent.alive;
			if (holding != body.HasBuff(ZabuzaBuffs.hiddenBuff))
			{
				if (holding)
				{
					body.AddBuff(ZabuzaBuffs.hiddenBuff);
					// Entering the cloud also grants a short Mist Rush buff.
					body.AddTimedBuff(ZabuzaBuffs.mistRushBuff, ZabuzaStaticValues.mistRushDuration);
				}
				else body.RemoveBuff(ZabuzaBuffs.hiddenBuff);
			}
			if (!holding) return;
			// The timer starts at zero, so enemies are checked on the first hidden tick and then
			// every half second.
			forgetTimer -= Time.fixedDeltaTime;
			if (forgetTimer <= 0f)
			{
				forgetTimer = forgetGap;
				LoseFarEnemies(body);
			}
		}

		private CharacterBody body;
		private MistZone current;
		private float forgetTimer;
	}
}
