// Engine stand-in: Unity's AnimationCurve and Keyframe, written from their documented behaviour.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [System.Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value == null) return;
                m_Keys.AddRange(value);
                SortKeys();
            }
        }

        public int length { get { return m_Keys.Count; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        private void SortKeys()
        {
            // Stable sort by time.
            Keyframe[] arr = m_Keys.ToArray();
            float[] times = new float[arr.Length];
            int[] order = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++) { times[i] = arr[i].time; order[i] = i; }
            System.Array.Sort(order, (p, q) => { int c = times[p].CompareTo(times[q]); return c != 0 ? c : p.CompareTo(q); });
            m_Keys.Clear();
            for (int i = 0; i < order.Length; i++) m_Keys.Add(arr[order[i]]);
        }

        // Returns the index of the added key, or -1 when a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            return i;
        }

        // Adds a key with smooth tangents taken from the curve's slope around it.
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == time) return -1;
            float tangent = 0f;
            if (i > 0 && i < m_Keys.Count)
            {
                Keyframe p = m_Keys[i - 1], n = m_Keys[i];
                if (n.time != p.time) tangent = (n.value - p.value) / (n.time - p.time);
            }
            else if (i > 0)
            {
                Keyframe p = m_Keys[i - 1];
                if (time != p.time) tangent = (value - p.value) / (time - p.time);
            }
            else if (i < m_Keys.Count)
            {
                Keyframe n = m_Keys[i];
                if (n.time != time) tangent = (n.value - value) / (n.time - time);
            }
            m_Keys.Insert(i, new Keyframe(time, value, tangent, tangent));
            return i;
        }

        /// <summary>
        /// This stub has no preWrapMode or postWrapMode. Before the first key and after the last,
        /// it always holds the end value, as Unity's default clamping does. Unity's Loop and
        /// PingPong modes are not available.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Keys[0];
            if (count == 1 || time <= first.time) return first.value;
            Keyframe last = m_Keys[count - 1];
            if (time >= last.time) return last.value;

            int hi = 1;
            while (hi < count - 1 && m_Keys[hi].time < time) hi++;
            Keyframe k0 = m_Keys[hi - 1], k1 = m_Keys[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float m0 = k0.outTangent, m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;

            // This is a plain cubic Hermite between the two keys. Unity also supports weighted
            // tangents (Keyframe inWeight, outWeight and weightedMode), which this stub's Keyframe
            // lacks.
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }
    }
}
