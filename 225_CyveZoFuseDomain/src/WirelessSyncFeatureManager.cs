namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Keeps an ear-to-ear synchronized feature (E2E.SynchronizedAutosteering and the like) the
    /// same on both instruments' current programs (001's advanced-features
    /// page passes the value one ear holds).
    /// </summary>
    public static class WirelessSyncFeatureManager
    {
        public static void ProcessSyncFeaturePair(string featureId, bool value)
        {
            Session session = Session.Instance;
            foreach (ActiveProduct activeProduct in new[] { session.ActiveProductRight, session.ActiveProductLeft })
            {
                Environment env = activeProduct?.CurrentProgram?.Environment;
                // Written only on a real change, so no change events are raised for nothing.
                if (env != null && env.ContainsFeatureWithId(featureId) && !Equals(env.Features[featureId].Value, value))
                {
                    env.SetFeatureValue(featureId, value);
                }
            }
        }
    }
}
