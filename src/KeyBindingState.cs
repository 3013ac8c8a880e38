/*
 * Lists the three outcomes of checking a toggle key against game bindings.
 */
namespace BonkCoopNavigation
{
    internal enum KeyBindingState { Available, Conflict, NotReady }
}
