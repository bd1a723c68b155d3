/*
 * Records a product identifier together with a promotion-visibility code, given either directly as
 * an int or mapped from one of three visibility names, and reports which of the three known states
 * it holds. Any other name gives -1, the unknown code, and then every Is method returns false.
 */
namespace MelriLor.Store {
    public class PromotedProductVisibility {

        public PromotedProductVisibility(string productIdentifier, string visibility) {
            Visibility = PRODUCT_UNKNOWN_VISIBILITY;
            if (visibility == "SKProductStorePromotionVisibilityDefault") {
                Visibility = PRODUCT_DEFAULT_VISIBILITY;
            }
            else if (visibility == "SKProductStorePromotionVisibilityHide") {
                Visibility = PRODUCT_HIDDEN_VISIBILITY;
            }
            else if (visibility == "SKProductStorePromotionVisibilityShow") {
                Visibility = PRODUCT_VISIBLE_VISIBILITY;
            }
            this.ProductId = productIdentifier;
        }

        public PromotedProductVisibility(string productIdentifier, int visibility) {
            Visibility = visibility;
            this.ProductId = productIdentifier;
        }

        public bool IsVisible() {
            return Visibility == PRODUCT_VISIBLE_VISIBILITY;
        }

        public bool IsHidden() {
            return Visibility == PRODUCT_HIDDEN_VISIBILITY;
        }

        public bool IsDefault() {
            return Visibility == PRODUCT_DEFAULT_VISIBILITY;
        }

        public int Visibility { get; private set; }
        public string ProductId { get; private set; }

        public static readonly int PRODUCT_UNKNOWN_VISIBILITY = -1;
        public static readonly int PRODUCT_VISIBLE_VISIBILITY = 1;
        public static readonly int PRODUCT_HIDDEN_VISIBILITY = 2;
        /// <summary>
        /// This field has no initializer, so it holds 0; an int of 0 passed to the second
        /// constructor therefore reads as default.
        /// </summary>
        public static readonly int PRODUCT_DEFAULT_VISIBILITY;
    }
}
