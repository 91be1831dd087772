using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OdinsRavenReturns;

/// <summary>
/// Odin's own raven, sat on a grave, with a soft glow beneath it and the
/// occasional caw while the player is within hearing.
/// </summary>
internal class RavenGuard : MonoBehaviour
{
	// Closer than this the raven has been found and stays quiet.
	private const float FoundDistance = 4f;
	// How loud the caw is at the edge of its range, compared with close by.
	private const float FarLoudness = 0.4f;
	// The caw is played no further than this from the listener.
	private const float EarDistance = 2f;
	// How often the top of the grave is measured again.
	private const float TopCheckInterval = 2f;
	// How fast the raven turns towards the player, in degrees per second.
	private const float RotateSpeed = 120f;
	private static Raven _template;
	private static bool _lookedForTemplate;
	private GameObject _raven;
	private Animator _animator;
	private Light _glow;
	private float _nextTopCheck;
	private float _nextCaw;
	private float _glowPhase;
	private static bool _reportedCaw;
	private static GameObject _cawSound;
	private static bool _lookedForCaw;
	private float _top = 1.4f;

	private void Start()
	{
		_glowPhase = Random.value * 10f;
		_nextCaw = Time.time + 3f + Random.value * 3f;
		MeasureTop();
	}

	private void LateUpdate()
	{
		if (Time.time >= _nextTopCheck)
		{
			MeasureTop();
		}

		UpdateRaven();
		UpdateGlow();
		UpdateCaw();
	}

	// When an emptied grave goes away near the player, the raven leaves the
	// way Hugin does.
	private void OnDestroy()
	{
		Player me = Player.m_localPlayer;
		Container container = GetComponent<Container>();
		if (container != null && container.GetInventory() != null && container.GetInventory().NrOfItems() == 0 && _raven != null && me != null && !me.IsDead() && _template != null && ZNetScene.instance != null && Vector3.Distance(me.transform.position, transform.position) < 40f)
		{
			_template.m_despawnEffect.Create(_raven.transform.position, _raven.transform.rotation);
		}

		if (_raven != null)
		{
			Destroy(_raven);
		}

		if (_glow != null)
		{
			Destroy(_glow.gameObject);
		}
	}

	// Asked of the config every frame, so turning the raven off hides it at once.
	private void UpdateRaven()
	{
		if (!Plugin.ShowRaven.Value)
		{
			if (_raven != null)
			{
				Destroy(_raven);
			}

			_raven = null;
			return;
		}

		if (_raven == null && !SpawnRaven())
		{
			return;
		}

		_raven.transform.position = transform.position + Vector3.up * _top;
		Player me = Player.m_localPlayer;
		if (me == null)
		{
			return;
		}

		Vector3 toPlayer = me.transform.position - _raven.transform.position;
		toPlayer.y = 0f;
		if (toPlayer.sqrMagnitude < 0.01f)
		{
			return;
		}

		Quaternion toward = Quaternion.LookRotation(toPlayer.normalized);
		// Signed, so the head turn plays towards the side the player is on.
		float turn = Vector3.SignedAngle(_raven.transform.forward, toPlayer, Vector3.up);
		if (_animator != null)
		{
			_animator.SetFloat("anglevel", Mathf.Abs(turn) > 15f ? 10f * Mathf.Sign(turn) : 0f, 0.4f, Time.deltaTime);
		}

		if (Mathf.Abs(turn) > 15f)
		{
			_raven.transform.rotation = Quaternion.RotateTowards(_raven.transform.rotation, toward, RotateSpeed * Time.deltaTime);
		}
	}

	// One model per grave, copied from Hugin's visual.
	private bool SpawnRaven()
	{
		Raven template = FindTemplate();
		if (template == null || template.m_visual == null)
		{
			return false;
		}

		// Made under an inactive holder so nothing on the copy wakes up before
		// it has been stripped.
		GameObject holder = new GameObject("OdinsRavenReturns_holder");
		holder.SetActive(false);
		GameObject body = Instantiate(template.m_visual, holder.transform);

		// The exclamation mark Hugin shows when he has something to say goes.
		string toExclamation = PathFrom(template.m_visual.transform, template.m_exclamation != null ? template.m_exclamation.transform : null);
		if (toExclamation != null)
		{
			Transform exclamation = body.transform.Find(toExclamation);
			if (exclamation != null)
			{
				Object.DestroyImmediate(exclamation.gameObject);
			}
		}

		// Everything that isn't the model.
		foreach (MonoBehaviour script in body.GetComponentsInChildren<MonoBehaviour>(true))
		{
			Object.DestroyImmediate(script);
		}

		foreach (Collider collider in body.GetComponentsInChildren<Collider>(true))
		{
			Object.DestroyImmediate(collider);
		}

		foreach (Rigidbody rigidbody in body.GetComponentsInChildren<Rigidbody>(true))
		{
			Object.DestroyImmediate(rigidbody);
		}

		// The model keeps the offset, rotation and scale it had under the
		// prefab's root, now under a root of our own.
		GameObject raven = new GameObject("OdinsRavenReturns_Raven");
		Transform templateRoot = template.transform;
		Transform visual = template.m_visual.transform;
		body.transform.SetParent(raven.transform, false);
		body.transform.localPosition = templateRoot.InverseTransformPoint(visual.position);
		body.transform.localRotation = Quaternion.Inverse(templateRoot.rotation) * visual.rotation;
		body.transform.localScale = visual.lossyScale;
		raven.transform.position = transform.position + Vector3.up * _top;

		// Facing the player from the start, or the grave's way when there is none.
		Player me = Player.m_localPlayer;
		Vector3 toPlayer = me != null ? me.transform.position - raven.transform.position : transform.forward;
		toPlayer.y = 0f;
		raven.transform.rotation = toPlayer.sqrMagnitude > 0.01f ? Quaternion.LookRotation(toPlayer.normalized) : transform.rotation;
		Destroy(holder);
		body.SetActive(true);

		_animator = body.GetComponentInChildren<Animator>();
		if (_animator != null)
		{
			_animator.fireEvents = false;
			_animator.SetTrigger("teleportin");
		}

		_raven = raven;
		return true;
	}

	// Path of `child` relative to `root`, or null when they are the same
	// object or the child is not beneath it.
	private static string PathFrom(Transform root, Transform child)
	{
		if (child == null || child == root)
		{
			return null;
		}

		string path = child.name;
		for (Transform parent = child.parent; parent != null; parent = parent.parent)
		{
			if (parent == root)
			{
				return path;
			}

			path = parent.name + "/" + path;
		}

		return null;
	}

	// Hugin rather than Munin, out of the tutorial's raven prefab.
	private static Raven FindTemplate()
	{
		if (_template != null || _lookedForTemplate)
		{
			return _template;
		}

		if (Tutorial.instance == null || Tutorial.instance.m_ravenPrefab == null)
		{
			return null;
		}

		_lookedForTemplate = true;
		foreach (Raven candidate in Tutorial.instance.m_ravenPrefab.GetComponentsInChildren<Raven>(true))
		{
			if (_template == null || _template.m_isMunin && !candidate.m_isMunin)
			{
				_template = candidate;
			}
		}

		if (_template == null)
		{
			Plugin.Log.LogWarning("Couldn't find Hugin's model; graves get a glow but no raven. A game update may have moved him.");
		}

		return _template;
	}

	// A soft blue light under the raven, flickering gently.
	private void UpdateGlow()
	{
		if (!Plugin.ShowGlow.Value)
		{
			if (_glow != null)
			{
				Destroy(_glow.gameObject);
			}

			_glow = null;
			return;
		}

		if (_glow == null)
		{
			GameObject lamp = new GameObject("OdinsRavenReturns_Glow");
			_glow = lamp.AddComponent<Light>();
			_glow.type = LightType.Point;
			_glow.color = new Color(0.55f, 0.75f, 1f);
			_glow.range = 6f;
			_glow.shadows = LightShadows.None;
		}

		_glow.transform.position = transform.position + Vector3.up * (_top * 0.6f);
		float t = Time.time + _glowPhase;
		_glow.intensity = 1.1f + 0.25f * Mathf.Sin(t * 1.7f) + 0.1f * Mathf.Sin(t * 4.3f);
	}

	// Now and then, while the player is within range but hasn't found the
	// grave yet, the raven caws.
	private void UpdateCaw()
	{
		if (Time.time < _nextCaw)
		{
			return;
		}

		_nextCaw = Time.time + Plugin.CawInterval.Value * Random.Range(0.7f, 1.3f);
		Player me = Player.m_localPlayer;
		if (!Plugin.Caw.Value || me == null || me.IsDead())
		{
			return;
		}

		float distance = Vector3.Distance(me.transform.position, transform.position);
		float reach = Plugin.CawDistance.Value;
		if (distance > reach || distance < FoundDistance)
		{
			return;
		}

		GameObject sound = FindCawSound();
		if (sound == null)
		{
			return;
		}

		// Played from the raven's direction, but close to the listener, so
		// the game's own falloff doesn't swallow it.
		Vector3 ravenAt = _raven != null ? _raven.transform.position : transform.position + Vector3.up * _top;
		Camera camera = Utils.GetMainCamera();
		Vector3 ear = camera != null ? camera.transform.position : me.transform.position;
		Vector3 toRaven = ravenAt - ear;
		Vector3 playAt = toRaven.magnitude > EarDistance ? ear + toRaven.normalized * EarDistance : ravenAt;
		float loudness = Plugin.CawVolume.Value * Mathf.Lerp(1f, FarLoudness, Mathf.Sqrt(Mathf.Clamp01(distance / reach)));
		GameObject sfx = Instantiate(sound, playAt, Quaternion.identity);
		foreach (ZSFX zsfx in sfx.GetComponentsInChildren<ZSFX>(true))
		{
			zsfx.m_playOnAwake = true;
			zsfx.SetVolumeModifier(loudness);
		}

		Destroy(sfx, 10f);
		if (!_reportedCaw)
		{
			_reportedCaw = true;
			StartCoroutine(ReportCaw(sfx, distance, loudness));
		}

		if (_animator != null)
		{
			_animator.SetTrigger("talk");
		}
	}

	// Logs how the first caw actually played, read a moment later off the
	// instance that was made.
	private static IEnumerator ReportCaw(GameObject sfx, float distance, float loudness)
	{
		yield return new WaitForSeconds(0.3f);
		if (sfx == null)
		{
			Plugin.Log.LogInfo(string.Format("First caw ({0:0} m away, loudness {1:0.00}): the sound was removed before it could be checked.", distance, loudness));
			yield break;
		}

		foreach (AudioSource source in sfx.GetComponentsInChildren<AudioSource>(true))
		{
			Plugin.Log.LogInfo(
				string.Format("First caw ({0:0} m away, loudness {1:0.00}): playing={2}, clip={3}, ", distance, loudness, source.isPlaying, source.clip != null ? source.clip.name : "none")
				+ string.Format("volume={0:0.00}, rolloff={1} {2:0}-{3:0} m, spatial={4:0.0}, ", source.volume, source.rolloffMode, source.minDistance, source.maxDistance, source.spatialBlend)
				+ string.Format("mixer={0}, mute={1}, enabled={2}", source.outputAudioMixerGroup != null ? source.outputAudioMixerGroup.name : "none", source.mute, source.enabled && source.gameObject.activeInHierarchy));
		}
	}

	// The crow's call first, then Hugin's own effects, then any loaded raven
	// or crow sound; logs what was tried.
	private static GameObject FindCawSound()
	{
		if (_cawSound != null || _lookedForCaw)
		{
			return _cawSound;
		}

		Raven template = FindTemplate();
		if (template == null || ZNetScene.instance == null)
		{
			return null;
		}

		_lookedForCaw = true;
		List<string> tried = new List<string>();
		GameObject crow = ZNetScene.instance.GetPrefab("Crow");
		RandomFlyingBird bird = crow != null ? crow.GetComponent<RandomFlyingBird>() : null;
		if (bird != null)
		{
			_cawSound = FirstAudible(bird.m_randomNoise, "the crow's call", tried, false);
		}
		else
		{
			tried.Add("the crow: not found");
		}

		if (_cawSound == null)
		{
			_cawSound = FirstAudible(template.m_idleEffect, "Hugin's idle effect", tried, false) ?? FirstAudible(template.m_despawnEffect, "Hugin's departure effect", tried, true);
		}

		if (_cawSound == null)
		{
			foreach (ZSFX zsfx in Resources.FindObjectsOfTypeAll<ZSFX>())
			{
				string name = zsfx.name.ToLowerInvariant();
				if ((name.Contains("raven") || name.Contains("crow")) && HasClips(zsfx) && !zsfx.gameObject.scene.IsValid())
				{
					_cawSound = zsfx.gameObject;
					tried.Add("loaded sound '" + zsfx.name + "'");
					break;
				}
			}
		}

		if (_cawSound != null)
		{
			Plugin.Log.LogInfo("The raven's caw is '" + _cawSound.name + "' (" + string.Join("; ", tried) + ").");
		}
		else
		{
			Plugin.Log.LogWarning("Couldn't find a bird call for the raven, so it stays quiet. Checked: " + string.Join("; ", tried) + ".");
		}

		return _cawSound;
	}

	private static GameObject FirstAudible(EffectList effects, string source, List<string> tried, bool nameMustMatch = false)
	{
		if (effects?.m_effectPrefabs == null || effects.m_effectPrefabs.Length == 0)
		{
			tried.Add(source + ": empty");
			return null;
		}

		foreach (EffectList.EffectData effect in effects.m_effectPrefabs)
		{
			if (effect?.m_prefab == null)
			{
				continue;
			}

			ZSFX zsfx = effect.m_prefab.GetComponentInChildren<ZSFX>(true);
			string name = effect.m_prefab.name.ToLowerInvariant();
			bool audible = zsfx != null && HasClips(zsfx) && (!nameMustMatch || name.Contains("raven") || name.Contains("crow") || name.Contains("caw"));
			tried.Add(source + ": '" + effect.m_prefab.name + "'" + (audible ? "" : " (no bird call)"));
			if (audible)
			{
				return zsfx.gameObject;
			}
		}

		return null;
	}

	private static bool HasClips(ZSFX zsfx)
	{
		return zsfx.m_audioClips != null && zsfx.m_audioClips.Length != 0;
	}

	// Where the top of the grave is, so the lamp and the raven sit on it
	// rather than inside it.
	private void MeasureTop()
	{
		_nextTopCheck = Time.time + TopCheckInterval;
		float highest = float.MinValue;
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			if (collider.enabled && !collider.isTrigger)
			{
				highest = Mathf.Max(highest, collider.bounds.max.y);
			}
		}

		if (highest > float.MinValue)
		{
			_top = Mathf.Clamp(highest - transform.position.y, 0.3f, 3f);
		}
	}
}
