/*
 * Holds a named value and tries to read it as a number. UseInSummary records whether that parse
 * succeeded. Setting ValueAsDouble also replaces Value with the number's string form.
 */
using System;

namespace SeltaDex {
    public class Property {
        private String name;
        private object value;
        private Double valueAsDouble;

        public Property(String name, object value) {
            this.Name = name;
            this.Value = value;
            // The value must not be null. For example, "3.5" stores 3.5 and sets UseInSummary to
            // true; "abc" stores 0 and sets it to false.
            this.UseInSummary = Double.TryParse(value.ToString(), out this.valueAsDouble);
        }

        public String Name {
            get { return this.name; }
            private set { this.name = value; }
        }

        public object Value {
            get { return this.value; }
            set { this.value = value; }
        }

        public Double ValueAsDouble {
            get { return this.valueAsDouble; }
            set {
                this.valueAsDouble = value;
                // Keeps Value in step with the number.
                this.Value = this.valueAsDouble.ToString();
            }
        }

        public Boolean UseInSummary { get; set; }
        public Boolean IsSummary { get; set; }
    }
}
