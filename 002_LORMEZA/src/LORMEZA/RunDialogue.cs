namespace LORMEZA
{
    /// <summary>
    /// Runs its Yarn node when the player interacts, e.g. reading a sign.
    /// </summary>
    public class RunDialogue : InteractionTrigger
    {
        public string startNode;

        public override void Interact()
        {
            GameManager.instance.dialogueRunner.StartDialogue(startNode);
        }
    }
}
