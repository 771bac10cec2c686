/*
 * Represents one resource entry of a row's analysis as nine caret-separated text fields, either
 * parsed from stored text or built from numbers. FromRaw keeps the original text, and ToText
 * returns it unchanged, so a loaded record is written back exactly as read, even when malformed.
 * Create leaves Raw null, so ToText joins the fields instead. The numeric properties parse their
 * text fields on every read through XdbNumber.ParseOrZero.
 */
using System;

namespace VelsaVo
{
    /// <summary>
    /// Единичен запис от анализа на ред.
    /// </summary>
    public sealed class XdbResourceRecord : IXdbResourceValues
    {
        /// <summary>
        /// Instances come only from FromRaw or Create, so a null Raw always means the record was
        /// built by Create.
        /// </summary>
        private XdbResourceRecord() { }

        /// <summary>Изходният текст на записа - за вече заредени записи.</summary>
        public string Raw { get; private set; }
        /// <summary>True, ако записът има 9 полета.</summary>
        public bool IsWellFormed { get; private set; }

        public string Code { get; private set; }
        public string Name { get; private set; }
        public string Unit { get; private set; }
        public string NormText { get; private set; }
        public string CoefficientText { get; private set; }
        public string PriceText { get; private set; }
        public string ValueText { get; private set; }
        public string Reserved { get; private set; }
        public string TypeTag { get; private set; }

        /// <summary>
        /// Derived from TypeTag on every read; only the text tag is stored and written.
        /// </summary>
        public XdbResourceKind Kind { get { return XdbAnalysisCodec.KindFromTag(TypeTag); } }
        public double Norm { get { return XdbNumber.ParseOrZero(NormText); } }
        public double Coefficient { get { return XdbNumber.ParseOrZero(CoefficientText); } }
        public double Price { get { return XdbNumber.ParseOrZero(PriceText); } }

        /// <summary>Разбор на един записан ресурс.</summary>
        public static XdbResourceRecord FromRaw(string raw)
        {
            XdbResourceRecord record = new XdbResourceRecord();
            // A null input is treated as empty, and splitting an empty string yields one part, so
            // it ends up in the malformed branch below.
            string[] parts = (raw ?? string.Empty).Split('^');

            record.Raw = raw ?? string.Empty;
            // Exactly nine parts are required, so a missing field or an extra caret changes the
            // count: for example, "a^b" gives 2 parts and is marked not well formed.
            record.IsWellFormed = parts.Length == XdbAnalysisCodec.FieldCount;

            if (!record.IsWellFormed)
            {
                // A malformed record exposes only empty fields, never partial data, but Raw still
                // holds the text, so ToText writes it back unchanged.
                record.Code = record.Name = record.Unit = string.Empty;
                record.NormText = record.CoefficientText = record.PriceText = string.Empty;
                record.ValueText = record.Reserved = record.TypeTag = string.Empty;
                return record;
            }

            record.Code = parts[0];
            record.Name = parts[1];
            record.Unit = parts[2];
            record.NormText = parts[3];
            record.CoefficientText = parts[4];
            record.PriceText = parts[5];
            record.ValueText = parts[6];
            record.Reserved = parts[7];
            record.TypeTag = parts[8];

            return record;
        }

        /// <summary>Нов запис за ресурс.</summary>
        public static XdbResourceRecord Create(string code, string name, string unit, double norm, double coefficient, double price, XdbResourceKind kind)
        {
            // Raw stays null so that ToText rebuilds the text from these fields. ValueText is
            // computed once, here, from norm, coefficient and price through
            // XdbCalculator.LineValue, and null strings become empty.
            return new XdbResourceRecord
            {
                Raw = null,
                IsWellFormed = true,
                Code = code ?? string.Empty,
                Name = name ?? string.Empty,
                Unit = unit ?? string.Empty,
                NormText = XdbNumber.FormatNorm(norm),
                CoefficientText = XdbNumber.FormatMoney(coefficient),
                PriceText = XdbNumber.FormatMoney(price),
                ValueText = XdbNumber.FormatMoney(XdbCalculator.LineValue(norm, coefficient, price)),
                Reserved = string.Empty,
                TypeTag = XdbAnalysisCodec.TagFromKind(kind)
            };
        }

        /// <summary>Текст за записване. Зареден запис се връща без промени.</summary>
        public string ToText()
        {
            // Any loaded record, well formed or not, is returned as read; its fields cannot be
            // edited because every setter is private.
            if (Raw != null)
                return Raw;

            // Fields are joined in the same order FromRaw reads them; a field that itself contains
            // '^' would shift the fields on the next read.
            return string.Join('^'.ToString(), new string[]
            {
                Code, Name, Unit, NormText, CoefficientText, PriceText, ValueText, Reserved, TypeTag
            });
        }
    }
}
