namespace LORMEZA
{
    /// <summary>
    /// Saved Yarn variables, one entry per variable.
    /// </summary>
    [System.Serializable]
    public struct StringVar
    {
        public string key;
        public string val;
    }

    [System.Serializable]
    public struct FloatVar
    {
        public string key;
        public float val;
    }

    [System.Serializable]
    public struct BoolVar
    {
        public string key;
        public bool val;
    }
}
