// Bio.cs and CharacterCreatorUI.cs import these namespaces without using anything from them; a
// namespace only exists in an assembly when it holds a type.
namespace HelperFunctions
{
    internal static class HelperFunctionsNamespace
    {
    }
}

namespace RPG.Dialogue
{
    internal static class DialogueNamespace
    {
    }
}
