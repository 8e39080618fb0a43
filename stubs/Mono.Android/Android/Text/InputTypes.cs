// Stand-in for the Android host (Mono.Android): Android.Text.InputTypes (the kind of text an editor takes).
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        /// <summary>
        /// Only part of Android's input type constants is defined in this stub; for example, the
        /// web email and web password text variations are absent.
        /// </summary>
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        MaskClass = 15,
        TextVariationNormal = 0,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        TextVariationEmailSubject = 48,
        TextVariationShortMessage = 64,
        TextVariationLongMessage = 80,
        TextVariationPersonName = 96,
        TextVariationPostalAddress = 112,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        TextVariationWebEditText = 160,
        TextVariationFilter = 176,
        TextVariationPhonetic = 192,
        NumberVariationNormal = 0,
        NumberVariationPassword = 16,
        DatetimeVariationNormal = 0,
        DatetimeVariationDate = 16,
        DatetimeVariationTime = 32,
        MaskVariation = 4080,
        TextFlagCapCharacters = 4096,
        TextFlagCapWords = 8192,
        TextFlagCapSentences = 16384,
        TextFlagAutoCorrect = 32768,
        TextFlagAutoComplete = 65536,
        TextFlagMultiLine = 131072,
        TextFlagImeMultiLine = 262144,
        TextFlagNoSuggestions = 524288,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        MaskFlags = 16773120,
    }
}
