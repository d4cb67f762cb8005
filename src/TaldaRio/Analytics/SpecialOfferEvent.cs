/*
 * Defines string-backed special-offer interaction values and an event that carries one of them.
 * The private constructor limits instances to the four static fields, so plain reference
 * comparison tells values apart.
 */
namespace TaldaRio.Analytics {
	public class SpecialOfferInteraction : StringEnum {
        private SpecialOfferInteraction(string name) : base(name) { }

        public static readonly SpecialOfferInteraction SHOW = new SpecialOfferInteraction("SHOW");
        public static readonly SpecialOfferInteraction HIDE = new SpecialOfferInteraction("HIDE");
        public static readonly SpecialOfferInteraction PRESS = new SpecialOfferInteraction("PRESS");
        public static readonly SpecialOfferInteraction BUY = new SpecialOfferInteraction("BUY");
    }

    public class SpecialOfferEvent {
        /// <summary>
        /// Set once in the constructor and read-only afterwards. It holds null if null was passed.
        /// </summary>
        public SpecialOfferInteraction InteractionType { get; }

        public SpecialOfferEvent(SpecialOfferInteraction interactionType) {
            this.InteractionType = interactionType;
        }
    }
}
