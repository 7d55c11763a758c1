/*
 * Poses a character's bones by hand once per frame. It first picks an idle, walk or run loop from
 * the smoothed horizontal speed and cross-fades between loops over 0.2 s. It then lays an attack
 * or death clip over that with its own weight, and writes the blended rotations to the bones and
 * the root position to the first bone. Hooks drives attacks through OnAttackStart and
 * OnAttackTrigger, and a clip waits at its hit frame until the trigger arrives. On death the
 * object clones itself as a corpse that plays the death clip and is destroyed after 12 s.
 */
using System;
using UnityEngine;

namespace Karateci
{
    public class KarateAnim : MonoBehaviour
    {
        /// <summary>
        /// Indexed in ModelData bone order, because pose index i is written to bones[i]. Only
        /// bones[0] receives the root position.
        /// </summary>
        public Transform[] bones;
        public bool corpse;

        private Clip loopClip;
        private Clip prevLoop;
        /// <summary>
        /// A loopBlend of 1 means no loop cross-fade is in progress.
        /// </summary>
        private float loopT, prevT, loopBlend = 1f;
        private float loopRate = 1f, prevRate = 1f;
        private Clip action;
        private float actT, actW;
        private bool actRunning;
        private bool triggered;
        private float holdTimer;
        private Vector3 lastPos;
        private float speed;
        private bool started;
        private static readonly System.Random rng = new System.Random();
        private object character;

        // göze batmayan yumuşatma için çalışma dizileri
        private Quaternion[] pa, pb, pc;
        /// <summary>
        /// Root positions that go with the pa, pb and pc pose buffers: the current loop (and the
        /// final pose), the previous loop, and the action.
        /// </summary>
        private Vector3 ra, rb, rc;

        private void Init()
        {
            if (started) return;
            started = true;
            int bc = ModelData.BoneCount;
            pa = new Quaternion[bc]; pb = new Quaternion[bc]; pc = new Quaternion[bc];
            loopClip = ModelData.clips["idle"];
            lastPos = transform.position;
            // A random start phase keeps several instances from idling in lockstep.
            loopT = (float)rng.NextDouble() * loopClip.Length;
        }

        private void Start()
        {
            Init();
            // A corpse copy skips the death subscription and shows the death clip at full weight
            // from its first frame.
            if (corpse) { Play("death", true); return; }
            var chType = ValheimReflection.GetGameType("Character");
            if (chType != null && transform.parent != null)
            {
                character = transform.parent.GetComponentInParent(chType);
                if (character != null && ValheimReflection.Has(character, "m_onDeath"))
                {
                    Delegate cur = ValheimReflection.GetFieldOrPropertyValue(character, "m_onDeath") as Delegate;
                    // Delegate.Combine keeps any handlers already subscribed. If there are none,
                    // it returns just the new OnDeath.
                    ValheimReflection.SetFieldValue(character, "m_onDeath", Delegate.Combine(cur, new Action(OnDeath)));
                }
            }
        }

        private void OnDeath()
        {
            try
            {
                // The clone has no parent, so copying lossyScale into localScale keeps its world
                // size. Its Start runs after corpse is set to true below.
                var go = UnityEngine.Object.Instantiate(this.gameObject, transform.position, transform.rotation);
                go.transform.localScale = transform.lossyScale;
                var ka = go.GetComponent(typeof(KarateAnim)) as KarateAnim;
                ka.corpse = true;
                UnityEngine.Object.Destroy(go, 12f);
            }
            catch (Exception e) { Plugin.Warn("Ölüm animasyonu: " + e.Message); }
        }

        public void OnAttackStart(string weaponName)
        {
            // A name containing "tekme" gets frontkick or roundhouse at even odds, and one
            // containing "cift" gets doubleslam. Any other name gets combo one time in three and
            // punch otherwise.
            string w = (weaponName ?? string.Empty).ToLowerInvariant();
            string chosen;
            if (w.Contains("tekme")) chosen = rng.Next(2) == 0 ? "frontkick" : "roundhouse";
            else if (w.Contains("cift")) chosen = "doubleslam";
            else chosen = rng.Next(3) == 0 ? "combo" : "punch";
            Play(chosen, false);
        }

        public void OnAttackTrigger() { triggered = true; }

        private void Play(string name, bool instant)
        {
            Init();
            Clip c;
            // An unknown clip name is ignored and the current action keeps playing.
            if (!ModelData.clips.TryGetValue(name, out c)) return;
            action = c;
            actT = 0f;
            actRunning = true;
            triggered = false;
            holdTimer = 0f;
            // When not instant, actW stays as it is, so the new clip fades in from the current
            // weight rather than from zero.
            if (instant) actW = 1f;
        }

        private void LateUpdate()
        {
            if (!started) Init();
            float dt = Time.deltaTime;
            if (dt <= 0f || bones == null) return;

            // hız → döngü seçimi
            if (!corpse)
            {
                Vector3 pos = transform.position;
                Vector3 d = pos - lastPos; d.y = 0f;
                lastPos = pos;
                // Speed is measured per unit of vertical scale. For example, 0.1 m in 0.02 s at
                // scale 2 gives 5 / 2 = 2.5, which is walk speed.
                float spd = (d.magnitude / dt) / Math.Max(0.1f, transform.lossyScale.y);
                // The speed is capped at 20 and then eased toward its target by min(1, 8·dt); at
                // dt 0.02 it closes 16% of the gap each frame.
                speed += (CapSpeed(spd) - speed) * Math.Min(1f, dt * 8f);

                string want; float rate;
                // At speed 2.5 the walk rate is 2.5 / 1.5 = 1.67, inside the 0.6–1.7 clamp. Run
                // divides by 5.2 and clamps to 0.75–1.5.
                if (speed < 0.3f) { want = "idle"; rate = 1f; }
                else if (speed < 3.4f) { want = "walk"; rate = Clamp(speed / 1.5f, 0.6f, 1.7f); }
                else { want = "run"; rate = Clamp(speed / 5.2f, 0.75f, 1.5f); }

                if (loopClip.name != want)
                {
                    // The old loop keeps its time and rate so it goes on playing while it fades
                    // out. A switch in the middle of a fade drops the older loop.
                    prevLoop = loopClip; prevT = loopT; prevRate = loopRate;
                    loopBlend = 0f;
                    loopClip = ModelData.clips[want];
                    loopT = 0f;
                }
                loopRate = rate;
                loopT += dt * loopRate;
                if (prevLoop != null)
                {
                    prevT += dt * prevRate;
                    // 200 ms yumuşak geçiş; dur–kalk tekmelenmesi olmaz
                    loopBlend += dt / 0.2f;
                    if (loopBlend >= 1f) { loopBlend = 1f; prevLoop = null; }
                }
            }

            // aksiyon önceliği
            if (action != null)
            {
                if (actRunning)
                {
                    // The action fades in fully over 0.08 s.
                    actW = Math.Min(1f, actW + dt / 0.08f);
                    // The hold point is three frames before hitFrame; punch at 30 fps would hold
                    // at (13−3)/30 ≈ 0.33 s. A hitFrame of 3 or less, including −1, means no hold.
                    float hitTime = action.hitFrame > 3 ? (action.hitFrame - 3) / action.fps : -1f;
                    // The clip freezes at the hit point until OnAttackTrigger arrives, and it
                    // releases itself after 1.2 s without one.
                    if (hitTime > 0f && !triggered && actT >= hitTime)
                    {
                        actT = hitTime;
                        holdTimer += dt;
                        if (holdTimer > 1.2f) triggered = true;
                    }
                    else actT += dt;
                    // Once the clip reaches its end, it fades out over 0.2 s. A corpse instead
                    // keeps its last frame.
                    if (actT >= action.Length) { actT = action.Length; actRunning = false; }
                }
                else if (!corpse)
                {
                    actW -= dt / 0.2f;
                    if (actW <= 0f) { actW = 0f; action = null; }
                }
            }

            // örnekle ve uygula
            if (!corpse)
            {
                Sample(loopClip, loopT, pa, out ra);
                if (prevLoop != null)
                {
                    Sample(prevLoop, prevT, pb, out rb);
                    for (int i = 0; i < pa.Length; i++) pa[i] = Quaternion.Slerp(pb[i], pa[i], loopBlend);
                    ra = Vector3.Lerp(rb, ra, loopBlend);
                }
            }
            if (action != null)
            {
                Sample(action, actT, pc, out rc);
                // A corpse never samples loops, so at full weight the action overwrites the whole
                // pose.
                if (corpse || actW >= 1f) { Array.Copy(pc, pa, pa.Length); ra = rc; }
                else
                {
                    for (int i = 0; i < pa.Length; i++) pa[i] = Quaternion.Slerp(pa[i], pc[i], actW);
                    ra = Vector3.Lerp(ra, rc, actW);
                }
            }
            // Both bounds are checked, so a bones array whose length differs from BoneCount still
            // works.
            for (int i = 0; i < bones.Length && i < pa.Length; i++)
                if (bones[i] != null) bones[i].localRotation = pa[i];
            if (bones.Length > 0 && bones[0] != null) bones[0].localPosition = ra;
        }

        private static float CapSpeed(float v) { return v > 20f ? 20f : v; }
        private static float Clamp(float v, float a, float b) { return v < a ? a : (v > b ? b : v); }

        /// <summary>
        /// Turns time into a fractional frame, t·fps, and interpolates between its two neighbouring
        /// frames. Rotations are stored frame-major, so bone b of frame f is at f·nb+b. For
        /// example, t 0.55 at 30 fps gives 16.5, so frames 16 and 17 are blended at k 0.5.
        /// </summary>
        private static void Sample(Clip c, float t, Quaternion[] outRot, out Vector3 root)
        {
            int nb = outRot.Length;
            float f = t * c.fps;
            int f0, f1; float k;
            if (c.loop)
            {
                // Looping clips wrap, including negative times, and the last frame blends back
                // into frame 0. Non-looping clips hold their final frame.
                f = f % c.frames; if (f < 0f) f += c.frames;
                f0 = (int)f; f1 = (f0 + 1) % c.frames; k = f - f0;
            }
            else
            {
                if (f >= c.frames - 1) { f0 = f1 = c.frames - 1; k = 0f; }
                else { f0 = (int)f; f1 = f0 + 1; k = f - f0; }
            }
            for (int b = 0; b < nb; b++)
                outRot[b] = Quaternion.Slerp(c.rot[f0 * nb + b], c.rot[f1 * nb + b], k);
            root = Vector3.Lerp(c.rootPos[f0], c.rootPos[f1], k);
        }
    }
}
