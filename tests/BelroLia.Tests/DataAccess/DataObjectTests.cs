/*
 * Checks the point objects directly, without a repository. It covers analog limits, the link
 * between a minimum point and a maximum point, the valid range of a multistate index, and which
 * property writes raise PropertyChanged.
 */
using BelroLia.Model.DataObjects;
using System.Collections.Generic;
using Xunit;

namespace BelroLia.Tests.DataAccess
{
    public class DataObjectTests
    {
        [Fact]
        public void AnAnalogValueIsInErrorOutsideItsLimitsOrAcrossItsPartner()
        {
            var minimum = new AnalogObj { PresentValue = "55", MinValue = "50", MaxValue = "90" };
            // The pair is linked both ways. Both 55 and 80 lie within 50–90, and the minimum stays
            // below the maximum, so neither point is in error.
            var maximum = new AnalogObj { PresentValue = "80", MinValue = "50", MaxValue = "90", MinValueObject = minimum };
            minimum.MaxValueObject = maximum;
            Assert.False(minimum.HasError || maximum.HasError);

            // 85 is still inside 50–90 but now passes the partner's 80, and the assertion expects
            // both points to report the error, not only the one written.
            minimum.PresentValue = "85";
            Assert.True(minimum.HasError && maximum.HasError);
            // 95 breaks the upper limit of 90, and "abc" cannot be read as a number; both points
            // are still expected to be in error.
            minimum.PresentValue = "95";
            maximum.PresentValue = "abc";
            Assert.True(minimum.HasError && maximum.HasError);
            // A placeholder without limits is never in error.
            Assert.False(new AnalogObj { PresentValue = "32767.0" }.HasError);
        }

        [Fact]
        public void AStateIndexIsInErrorOutsideItsStates()
        {
            // With three states the valid indexes run from 0 to 2, so 2 is the last valid one,
            // while 3 and -1 fall just outside on either side.
            var state = new MultistateObj { PresentValue = "2", MaxValue = "2", States = new List<string> { "Off", "Auto", "Cool" } };
            Assert.False(state.HasError);

            state.PresentValue = "3";
            Assert.True(state.HasError);
            state.PresentValue = "-1";
            Assert.True(state.HasError);
        }

        [Fact]
        public void OnlyARealChangeOfValueIsAnnounced()
        {
            var point = new StringObj { PresentValue = "UV" };
            var changes = new List<string>();
            point.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            point.PresentValue = "UV";
            point.PresentValue = "DOAS";
            point.Visibility = true;
            point.ReadWrite = false;

            // The repeated "UV" write and the ReadWrite write raise no event; the new "DOAS" and
            // Visibility each raise one, in that order.
            Assert.Equal(new[] { "PresentValue", "Visibility" }, changes);
        }
    }
}
