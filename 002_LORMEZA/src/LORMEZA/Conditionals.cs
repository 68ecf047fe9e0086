namespace LORMEZA
{
    [System.Serializable]
    public class VariableConditional
    {
        /// <summary>
        /// The leading "$" is optional.
        /// </summary>
        public string variableName;
        public bool isTrue;
    }

    [System.Serializable]
    public class CharaConditional
    {
        public CharacterPresence rule;
        public CharacterProfile profile;
    }

    /// <summary>
    /// Passes when the quest has reached the objective, or, with under, when it has not.
    /// </summary>
    [System.Serializable]
    public class QuestState
    {
        public Quest quest;
        public int objective;
        public bool under;
    }

    [System.Serializable]
    public class FontSizeLengthThreshold
    {
        public int stringLength;
        public float fontSize;
    }

    /// <summary>
    /// A censored word and the character index where it starts.
    /// </summary>
    public class CensorData
    {
        public string text;
        public int startPos;
    }
}
