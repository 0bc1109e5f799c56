/*
 * Unit tests of the shared validation rules, of the RDP configuration's hash and of the JSON
 * converter between role-name arrays and the Roles flags; none of them starts the program.
 */
using Common.Enums;
using Common.JsonConverters;
using Common.Validation.DataErrorValidation;
using Common.Validation.DataErrorValidation.Rules;
using Domain.Rdp;
using Newtonsoft.Json;
using Xunit;

namespace FenleLio.Tests
{
    public class CommonAndDomainTests
    {
        private class RolesHolder
        {
            /// <summary>
            /// The property is read from a JSON array of role names and written back as one.
            /// </summary>
            [JsonConverter(typeof(ArrayToFlagsConverter<Roles>))]
            public Roles Roles { get; set; }
        }

        [Fact]
        public void ValidatableObject_KeepsFirstFailingRuleMessage_AndClearsWhenValid()
        {
            // The rules are checked in the order given and Error keeps the message of the first
            // one that fails. "12a" fails the regex rule, so the error is "Numbers only". "123"
            // passes it but fails the six-character minimum. "123456" passes all three rules.
            var code = new ValidatableObject<string>("12a",
                new ValueRequiredValidation(),
                new RegexValidation("([0-9][0-9]*)") { ValidationMessage = "Numbers only" },
                new MinLengthValidation(6) { ValidationMessage = "Please enter 6 digits" });

            Assert.False(code.Validate());
            Assert.Equal("Numbers only", code.Error);

            code.Value = "123";
            Assert.False(code.Validate());
            Assert.Equal("Please enter 6 digits", code.Error);

            code.Value = "123456";
            Assert.True(code.Validate());
            Assert.False(code.HasErrors);
            // The implicit conversion to string yields Value.
            string value = code;
            Assert.Equal("123456", value);

            // WithError sets an error by hand without running the rules, and Clear makes the
            // object valid again.
            code.WithError("Wrong code");
            Assert.True(code.HasErrors);
            code.Clear();
            Assert.True(code.IsValid);
        }

        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user example.com", false)]
        public void EmailValidation_AcceptsOnlyAddresses(string value, bool valid)
        {
            Assert.Equal(valid, new EmailValidation().Check(value));
        }

        [Fact]
        public void RdpConfiguration_HashFollowsValues()
        {
            // Two fresh defaults hash alike, a toggled flag changes the hash and toggling it back
            // restores it, so the hash is built from the field values and not from object
            // identity.
            var saved = RdpConfiguration.PrepareDefaultConfiguration();
            var edited = RdpConfiguration.PrepareDefaultConfiguration();
            Assert.Equal(saved.GetHashCode(), edited.GetHashCode());

            edited.IsSharedPrinters = !edited.IsSharedPrinters;
            Assert.NotEqual(saved.GetHashCode(), edited.GetHashCode());

            edited.IsSharedPrinters = saved.IsSharedPrinters;
            Assert.Equal(saved.GetHashCode(), edited.GetHashCode());
        }

        [Fact]
        public void ArrayToFlagsConverter_ReadsRoleNamesIntoFlags_AndWritesThemBack()
        {
            // "MSPTECHNICIAN" still matches msptechnician, and "unknown" is dropped without an
            // error.
            var holder = JsonConvert.DeserializeObject<RolesHolder>("{\"roles\":[\"mspadmin\",\"MSPTECHNICIAN\",\"unknown\"]}");
            Assert.Equal(Roles.mspadmin | Roles.msptechnician, holder.Roles);

            var json = JsonConvert.SerializeObject(holder);
            // Written back under the C# property name "Roles", with each set flag as its enum
            // member name.
            Assert.Equal("{\"Roles\":[\"mspadmin\",\"msptechnician\"]}", json);
        }
    }
}
