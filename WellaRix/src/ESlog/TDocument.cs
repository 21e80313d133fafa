/*
 * Holds one document's header, its sender, receiver and debtor party fields, reference documents
 * and line items, and checks them in one pass. Validate walks the fields in a fixed order and
 * returns false at the first failed check. Before returning, it records a translated message and
 * the offending field name through SetError, which LastError and LastErrorDescription then expose.
 * Along the way it rewrites fields in place: it strips spaces from bank accounts and BICs, pads
 * eight-character BICs with XXX, and normalizes tax IDs and company statuses. The ValidateType
 * flag decides which checks apply, and any exception is logged through CDebug and reported as a
 * system error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESlog
{
    /// <summary>
    /// Plain data holder with public fields; callers fill it directly and then call Validate, which
    /// may alter several fields as a side effect.
    /// </summary>
    internal class TDocument
    {
        /// <summary>
        /// Bit flags tested with (flag &amp; X) == X. Default is 0x01 and UJP is 0x03, so UJP
        /// contains the Default bit. With UJP, 0x03 &amp; 0x01 == 0x01 holds, so every
        /// Default-guarded check also runs. With Default, 0x01 &amp; 0x03 == 0x01, which is not
        /// 0x03, so UJP-only checks are skipped.
        /// </summary>
        public enum ValidateType
        {
            Default = 0x01,
            UJP = 0x03
        }

        public DocumentType Type;
        public string DocumentNumber;
        public DateTime Created;
        public DateTime FromDate;
        public DateTime ToDate;
        public DateTime Serviced;
        public string Currency;
        public string City;
        public bool Paid;
        public DateTime PaymentTerm;
        public string PaymentReference;
        public string ExternalCode;
        public string CustomText;
        public string HeaderText;

        public string SenderTitle;
        public string SenderAddress;
        public string SenderCity;
        public string SenderCountryTitle;
        public string SenderPost;
        public string SenderCountry;
        public string SenderBankAccount;
        public string SenderBankTitle;
        public string SenderBankBic;
        public string SenderId;
        public CompanyStatus SenderStatus;
        public string SenderRegistrationNumber;

        public string ReceiverTitle;
        public string ReceiverAddress;
        public string ReceiverCity;
        public string ReceiverCountryTitle;
        public string ReceiverPost;
        public string ReceiverCountry;
        public string ReceiverBankAccount;
        public string ReceiverBankTitle;
        public string ReceiverBankBic;
        public string ReceiverId;
        public CompanyStatus ReceiverStatus;
        public string ReceiverCipher;
        public string ReceiverRegistrationNumber;

        public string DebtorTitle;
        public string DebtorAddress;
        public string DebtorCity;
        public string DebtorCountryTitle;
        public string DebtorPost;
        public string DebtorCountry;
        public string DebtorBankAccount;
        public string DebtorBankTitle;
        public string DebtorBankBic;
        public string DebtorId;
        public CompanyStatus DebtorStatus;
        public string DebtorCipher;
        public string DebtorRegistrationNumber;

        /// <summary>
        /// Starts empty in the constructor; Validate only checks each item's ItemType, so an empty
        /// list passes.
        /// </summary>
        public List<TItem> Items;
        /// <summary>
        /// Required to be non-empty only under UJP; a null entry in the list would throw inside
        /// Validate and be reported as a system error.
        /// </summary>
        public List<TReferenceDocument> ReferenceDocuments;

        /// <summary>
        /// One referenced document, identified by a type string and a number; under UJP both must
        /// be non-empty.
        /// </summary>
        public class TReferenceDocument
        {
            public string DocumentType;
            public string DocumentNumber;
        }

        /// <summary>
        /// Both lists are created here so Validate can read Count without a null check.
        /// </summary>
        public TDocument()
        {
            Items = new List<TItem>();
            ReferenceDocuments = new List<TReferenceDocument>();
        }

        /// <summary>
        /// The bool is marshalled as a single byte for unmanaged callers. It returns true only if
        /// every applicable check passes. On false, LastError holds the first recorded message.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Validate(ValidateType iValidateType)
        {
            try
            {
                // Document number is required in every mode, and must be non-empty and at most 20
                // characters.
                if (DocumentNumber == null || DocumentNumber.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549897B8", "Številka dokumenta ni podana."), "DocumentNumber");
                    return false;
                }
                if (DocumentNumber.Length > 20)
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549897C9", "Številka dokumenta je predolga. Največja dovoljena dolžina je 20 znakov."), "DocumentNumber");
                    return false;
                }
                // A missing header text fails only under UJP. The field name passed to SetError
                // here is spelled HederText.
                if (HeaderText == null || HeaderText.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "5692E730", "Besedilo glave ni podano."), "HederText");
                        return false;
                    }
                }

                // With no references, only UJP fails. Otherwise each reference is checked, and an
                // empty type or number again fails only under UJP.
                if (ReferenceDocuments.Count == 0)
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "5692EC9E", "Referenčni dokument ni podan."), "ReferenceDocuments");
                        return false;
                    }
                }
                else
                {
                    for (int i = 0; i < ReferenceDocuments.Count; i++)
                    {
                        TReferenceDocument refDoc = ReferenceDocuments[i];
                        if (refDoc.DocumentType == null || refDoc.DocumentType.Equals(""))
                        {
                            if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                            {
                                SetError(CTranslator.Translate("AOESlog" + "_" + "5692ECED", "Vrsta referenčnega dokumenta ni podana."), "ReferenceDocuments.DocumentType");
                                return false;
                            }
                        }
                        if (refDoc.DocumentNumber == null || refDoc.DocumentNumber.Equals(""))
                        {
                            if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                            {
                                SetError(CTranslator.Translate("AOESlog" + "_" + "5692ECCD", "Številka referenčnega dokumenta ni podana."), "ReferenceDocuments.DocumentNumber");
                                return false;
                            }
                        }
                    }
                }

                // Sender title, address, city, country title, postcode and country are required in
                // every mode. SenderCountry must be set before the tax ID handling below, which
                // can prefix it onto SenderId.
                if (SenderTitle == null || SenderTitle.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "5692E734", "Naziv izdajatelja ni podan."), "SenderTitle");
                    return false;
                }
                if (SenderAddress == null || SenderAddress.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549B33CF", "Naslov izdajatelja ni podan."), "SenderAddress");
                    return false;
                }
                if (SenderCity == null || SenderCity.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549B33D9", "Kraj izdajatelja ni podan."), "SenderCity");
                    return false;
                }
                if (SenderCountryTitle == null || SenderCountryTitle.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549B33FF", "Naziv države izdajatelja ni podan."), "SenderCountryTitle");
                    return false;
                }
                if (SenderPost == null || SenderPost.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549B3418", "Poštna številka izdajatelja ni podana."), "SenderPost");
                    return false;
                }
                if (SenderCountry == null || SenderCountry.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "549B341E", "Država izdajatelja ni podana."), "SenderCountry");
                    return false;
                }

                // The sender registration number is demanded only under UJP.
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (SenderRegistrationNumber == null || SenderRegistrationNumber.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "5692E788", "Matična številka izdajatelja ni podana."), "SenderRegistrationNumber");
                        return false;
                    }
                }

                // The account must be present, and only then are spaces removed from it.
                if (SenderBankAccount == null || SenderBankAccount.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "547608C1", "TRR izdajatelja ni podan."), "SenderBankAccount");
                    return false;
                }
                SenderBankAccount = SenderBankAccount.Replace(" ", "");
                // The sender BIC is mandatory. After spaces are removed, an 8-character code is
                // padded to 11 with XXX before CValidators.ValidBic sees it. For example, "ABCD EF
                // GH" becomes "ABCDEFGH", and then "ABCDEFGHXXX".
                if (SenderBankBic == null || SenderBankBic.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "5489C023", "BIC koda banke pošiljatelja ni podana."), "TDocument.SenderBankBic");
                    return false;
                }
                SenderBankBic = SenderBankBic.Replace(" ", "");
                if (SenderBankBic.Length == 8)
                    SenderBankBic += "XXX";
                if (!CValidators.ValidBic(SenderBankBic))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0FD", "BIC koda banke pošiljatelja ni pravilna."), "TDocument.SenderBankBic");
                    return false;
                }
                // The sender tax ID is required and must have at least 3 characters. The length
                // check also guards the Substring(0, 1) and Substring(1, 1) calls below from
                // throwing.
                if (SenderId == null || SenderId.Equals(""))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C184", "Davčna številka pošiljatelja ni podana."), "TDocument.SenderId");
                    return false;
                }
                if (SenderId.Length < 3)
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C185", "Davčna številka pošiljatelja je podana v napačni obliki."), "TDocument.SenderId");
                    return false;
                }
                // NotDefined is rejected for the sender. Any other status either resolves from the
                // ID or adjusts the ID to match it.
                if (SenderStatus == CompanyStatus.NotDefined)
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "54B7CB1B", "Status pošiljatelja ni podan."), "TDocument.SenderStatus");
                    return false;
                }
                // Auto-detection looks at the first two characters. If IsInteger rejects both, as
                // with a letter prefix like "SI12345678", the status becomes Taxable; otherwise,
                // as with "12345678", it becomes NonTaxable. The ID itself is left unchanged in
                // this branch.
                if (SenderStatus == CompanyStatus.AutoDetectFromId)
                {
                    if (!CValidators.IsInteger(SenderId.Substring(0, 1), false) && !CValidators.IsInteger(SenderId.Substring(1, 1), false))
                        SenderStatus = CompanyStatus.Taxable;
                    else
                        SenderStatus = CompanyStatus.NonTaxable;
                }
                else
                {
                    // A NonTaxable ID loses a two-letter prefix: "SI12345678" becomes "12345678".
                    if (SenderStatus == CompanyStatus.NonTaxable)
                    {
                        if (!CValidators.IsInteger(SenderId.Substring(0, 1), false) && !CValidators.IsInteger(SenderId.Substring(1, 1), false))
                            SenderId = SenderId.Substring(2);
                    }
                    else if (SenderStatus == CompanyStatus.Taxable)
                    {
                        if (CValidators.IsInteger(SenderId.Substring(0, 1), false))
                            SenderId = SenderCountry + SenderId;
                    }
                }
                // Runs after normalization, so ValidateVatId sees the rewritten SenderId together
                // with SenderCountry.
                if (!CValidators.ValidateVatId(SenderId, SenderCountry, true))
                {
                    SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C18A", "Davčna številka pošiljatelja ni pravilna."), "TDocument.SenderId");
                    return false;
                }

                // Under UJP every receiver address field and the registration number must be
                // present. In Default mode these fields are not checked at all.
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverTitle == null || ReceiverTitle.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0AA", "Naziv prejemnika ni podan."), "ReceiverTitle");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverAddress == null || ReceiverAddress.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0AF", "Naslov prejemnika ni podan."), "ReceiverAddress");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverCity == null || ReceiverCity.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0B3", "Kraj prejemnika ni podan."), "ReceiverCity");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverCountryTitle == null || ReceiverCountryTitle.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0B5", "Naziv države prejemnika ni podan."), "ReceiverCountryTitle");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverPost == null || ReceiverPost.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0B8", "Poštna številka prejemnika ni podana."), "ReceiverPost");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverCountry == null || ReceiverCountry.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0BB", "Država prejemnika ni podana."), "ReceiverCountry");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (ReceiverRegistrationNumber == null || ReceiverRegistrationNumber.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "5692E7A6", "Matična številka prejemnika ni podana."), "ReceiverRegistrationNumber");
                        return false;
                    }
                }

                // A missing account fails only under UJP; a present one has its spaces removed.
                if (ReceiverBankAccount == null || ReceiverBankAccount.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C0BE", "TRR prejemnika ni podan."), "ReceiverBankAccount");
                        return false;
                    }
                }
                else
                    ReceiverBankAccount = ReceiverBankAccount.Replace(" ", "");
                // An absent receiver BIC fails only under UJP. A present one is cleaned and padded
                // exactly like the sender's. An invalid result fails whenever the Default bit is
                // set, which is true for both defined values.
                if (ReceiverBankBic == null || ReceiverBankBic.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C161", "BIC koda banke prejemnika ni podana."), "TDocument.ReceiverBankBic");
                        return false;
                    }
                }
                else
                {
                    ReceiverBankBic = ReceiverBankBic.Replace(" ", "");
                    if (ReceiverBankBic.Length == 8)
                        ReceiverBankBic += "XXX";
                    if (!CValidators.ValidBic(ReceiverBankBic))
                    {
                        if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                        {
                            SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C163", "BIC koda banke prejemnika ni pravilna."), "TDocument.ReceiverBankBic");
                            return false;
                        }
                    }
                }
                // These checks run as one else-if chain, so at most one branch runs. An empty ID
                // fails only under UJP. Otherwise the ID must have at least 3 characters and pass
                // ValidateVatId before any status handling happens.
                if (ReceiverId == null || ReceiverId.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C164", "Davčna številka prejemnika ni podana."), "TDocument.ReceiverId");
                        return false;
                    }
                }
                else if (ReceiverId.Length < 3)
                {
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C165", "Davčna številka prejemnika je podana v napačni obliki."), "TDocument.ReceiverId");
                        return false;
                    }
                }
                else if (!CValidators.ValidateVatId(ReceiverId, ReceiverCountry, true))
                {
                    // Unlike the sender, the receiver ID is validated as given, before the status
                    // branches below may strip or prefix it.
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7C169", "Davčna številka prejemnika ni pravilna."), "TDocument.ReceiverId");
                        return false;
                    }
                }
                else if (ReceiverStatus == CompanyStatus.NotDefined)
                {
                    // A receiver status of NotDefined is reached only once the ID has passed the
                    // checks above, and it fails while the Default bit is set.
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54B7CB2A", "Status prejemnika ni podan."), "TDocument.ReceiverStatus");
                        return false;
                    }
                }
                else if (ReceiverStatus == CompanyStatus.AutoDetectFromId)
                {
                    // This uses the same first-two-characters rule as the sender, for example
                    // "SI12345678" giving Taxable. The 3-character minimum checked earlier keeps
                    // Substring(1, 1) in range.
                    if (!CValidators.IsInteger(ReceiverId.Substring(0, 1), false) && !CValidators.IsInteger(ReceiverId.Substring(1, 1), false))
                        ReceiverStatus = CompanyStatus.Taxable;
                    else
                        ReceiverStatus = CompanyStatus.NonTaxable;
                }
                else
                {
                    // NonTaxable strips a two-letter prefix, and Taxable prepends ReceiverCountry
                    // to an ID that starts with a digit. The result is not revalidated.
                    if (ReceiverStatus == CompanyStatus.NonTaxable)
                    {
                        if (!CValidators.IsInteger(ReceiverId.Substring(0, 1), false) && !CValidators.IsInteger(ReceiverId.Substring(1, 1), false))
                            ReceiverId = ReceiverId.Substring(2);
                    }
                    else if (ReceiverStatus == CompanyStatus.Taxable)
                    {
                        if (CValidators.IsInteger(ReceiverId.Substring(0, 1), false))
                            ReceiverId = ReceiverCountry + ReceiverId;
                    }
                }

                // Under UJP every debtor address field and the registration number must be
                // present, mirroring the receiver block.
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorTitle == null || DebtorTitle.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF513F", "Naziv naročnika ni podan."), "DebtorTitle");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorAddress == null || DebtorAddress.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5144", "Naslov naročnika ni podan."), "DebtorAddress");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorCity == null || DebtorCity.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF514A", "Kraj naročnika ni podan."), "DebtorCity");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorCountryTitle == null || DebtorCountryTitle.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF514F", "Naziv države naročnika ni podan."), "DebtorCountryTitle");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorPost == null || DebtorPost.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5156", "Poštna številka naročnika ni podana."), "DebtorPost");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorCountry == null || DebtorCountry.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF515B", "Država naročnika ni podana."), "DebtorCountry");
                        return false;
                    }
                }
                if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                {
                    if (DebtorRegistrationNumber == null || DebtorRegistrationNumber.Equals(""))
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "5692E7BE", "Matična številka naročnika ni podana."), "DebtorRegistrationNumber");
                        return false;
                    }
                }

                // Debtor account and BIC follow the receiver rules: absence fails only under UJP.
                // Values are stripped of spaces, and an 8-character BIC is padded with XXX before
                // ValidBic.
                if (DebtorBankAccount == null || DebtorBankAccount.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF515F", "TRR naročnika ni podan."), "DebtorBankAccount");
                        return false;
                    }
                }
                else
                    DebtorBankAccount = DebtorBankAccount.Replace(" ", "");
                if (DebtorBankBic == null || DebtorBankBic.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5163", "BIC koda banke naročnika ni podana."), "TDocument.DebtorBankBic");
                        return false;
                    }
                }
                else
                {
                    DebtorBankBic = DebtorBankBic.Replace(" ", "");
                    if (DebtorBankBic.Length == 8)
                        DebtorBankBic += "XXX";
                    if (!CValidators.ValidBic(DebtorBankBic))
                    {
                        if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                        {
                            SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5167", "BIC koda banke naročnika ni pravilna."), "TDocument.DebtorBankBic");
                            return false;
                        }
                    }
                }
                // The debtor ID chain mirrors the receiver's. It runs the emptiness, length and
                // ValidateVatId checks first, and only then resolves or applies DebtorStatus.
                if (DebtorId == null || DebtorId.Equals(""))
                {
                    if ((iValidateType & ValidateType.UJP) == ValidateType.UJP)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF516E", "Davčna številka naročnika ni podana."), "TDocument.DebtorId");
                        return false;
                    }
                }
                else if (DebtorId.Length < 3)
                {
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5174", "Davčna številka naročnika je podana v napačni obliki."), "TDocument.DebtorId");
                        return false;
                    }
                }
                else if (!CValidators.ValidateVatId(DebtorId, DebtorCountry, true))
                {
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF517C", "Davčna številka naročnika ni pravilna."), "TDocument.DebtorId");
                        return false;
                    }
                }
                else if (DebtorStatus == CompanyStatus.NotDefined)
                {
                    if ((iValidateType & ValidateType.Default) == ValidateType.Default)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "54CF5177", "Status naročnika ni podan."), "TDocument.DebtorStatus");
                        return false;
                    }
                }
                else if (DebtorStatus == CompanyStatus.AutoDetectFromId)
                {
                    // Auto-detected debtor status follows the same two-character rule, with the ID
                    // left untouched.
                    if (!CValidators.IsInteger(DebtorId.Substring(0, 1), false) && !CValidators.IsInteger(DebtorId.Substring(1, 1), false))
                        DebtorStatus = CompanyStatus.Taxable;
                    else
                        DebtorStatus = CompanyStatus.NonTaxable;
                }
                else
                {
                    // This mirrors the receiver: NonTaxable drops a two-letter prefix, and Taxable
                    // prepends DebtorCountry to a leading digit. With DebtorCountry "SI",
                    // "12345678" becomes "SI12345678".
                    if (DebtorStatus == CompanyStatus.NonTaxable)
                    {
                        if (!CValidators.IsInteger(DebtorId.Substring(0, 1), false) && !CValidators.IsInteger(DebtorId.Substring(1, 1), false))
                            DebtorId = DebtorId.Substring(2);
                    }
                    else if (DebtorStatus == CompanyStatus.Taxable)
                    {
                        if (CValidators.IsInteger(DebtorId.Substring(0, 1), false))
                            DebtorId = DebtorCountry + DebtorId;
                    }
                }

                // Items are checked last, so any party error is reported before an item with
                // ItemType.NotDefined.
                for (int i = 0; i < Items.Count; i++)
                {
                    TItem Item = Items[i];
                    if (Item.ItemType == ItemType.NotDefined)
                    {
                        SetError(CTranslator.Translate("AOESlog" + "_" + "549930F3", "Neznana vrsta artikla."), "ItemType");
                        return false;
                    }
                }

                // Reaching here means every applicable check passed; the normalized field values
                // remain in place.
                return true;
            }
            catch (Exception doe)
            {
                // The report combines the exception message and its stack trace with the current
                // environment stack trace, and the same text goes to all three CDebug calls.
                string exceptionMessage = "TDocument::Validate: " + doe.Message + "(" + doe.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(exceptionMessage);
                CDebug.Write(exceptionMessage);
                CDebug.SendMail("Debug report", exceptionMessage);
                // The system error uses an empty field name, so LastErrorDescription is blank for
                // exceptions.
                SetError(CTranslator.Translate("AOESlog" + "_" + "545B6734", "Sistemska napaka.") + "\r\n" + CTranslator.Translate("AOESlog" + "_" + "545B6731", "Opis napake") + ": " + doe.Message + "(" + doe.StackTrace + ")", "");
                return false;
            }
        }

        /// <summary>
        /// These hold the first message and field name recorded by SetError on this instance.
        /// </summary>
        private string p_sLastError;
        private string p_sLastErrorDescription;

        public string LastError
        {
            get { return p_sLastError; }
        }

        public string LastErrorDescription
        {
            get { return p_sLastErrorDescription; }
        }

        /// <summary>
        /// Only the first call takes effect: while p_sLastError is non-null, later messages are
        /// ignored. Repeated Validate calls on the same instance therefore keep reporting the
        /// earliest recorded message.
        /// </summary>
        private void SetError(string sErrorMessage, string sErrorDescription)
        {
            if (p_sLastError == null)
            {
                p_sLastError = sErrorMessage;
                p_sLastErrorDescription = sErrorDescription;
            }
        }
    }
}
