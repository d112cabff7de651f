namespace Renvofen
{
    public static class MCTables
    {
        // Ambient-occlusion weight per ray sample; DynamicChunk reads every 4th entry from [1], nearer samples weigh more.
        public static readonly float[] occlusion_amt = buildOcclusion(35);

        static float[] buildOcclusion(int length)
        {
            float[] amt = new float[length];
            for (int i = 0; i < length; i++) {
                amt[i] = 1f / (1f + i * 0.25f);
            }
            return amt;
        }
    }
}
