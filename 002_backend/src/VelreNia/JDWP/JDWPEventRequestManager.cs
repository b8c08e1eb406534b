/*
 * Holds one event-request modifier as a kind plus an untyped value. Both are set at construction
 * and can only be read afterwards, so a user casts ModifierValue according to its kind.
 */
namespace VelreNia.JDWP
{
    internal class JDWPEventModifier
    {
        private EvtModifierKind m_modifierKind;
        private object m_modifierValue;

        internal EvtModifierKind ModifierKind => m_modifierKind;
        internal object ModifierValue => m_modifierValue;

        internal JDWPEventModifier(EvtModifierKind modifierKind, object modifierValue)
        {
            m_modifierKind = modifierKind;
            m_modifierValue = modifierValue;
        }
    }
}
