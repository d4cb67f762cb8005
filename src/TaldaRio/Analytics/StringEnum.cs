/*
 * Base for string-backed enumerations: each value keeps the name that ToString returns.
 */
namespace TaldaRio.Analytics {
    public class StringEnum {
        private string name;

        protected StringEnum(string name) {
            this.name = name;
        }

        public override string ToString() {
            return name;
        }
    }
}
