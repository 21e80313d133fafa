using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

internal partial class CWndAddAcceptance : CWindow {
  public static CWndAddAcceptance m_pInstance;

  public ValueType m_iComputer;
  public ValueType m_iSequence;

  public ValueType m_iSourceComputer;
  public ValueType m_iSourceSequence;

  public CPanel m_pLayout;
  public ContextMenuStrip m_pMenu;
  public Hashtable m_pMenuElements;

  public CCommunicationDocument m_pRStorages;
  public Hashtable m_pCompanies;

  public ValueType m_iDocumentItem;
  public ValueType m_iItem;

  public ValueType m_iPartner;
  public XmlElement m_pXmlPartner;

  public CTextBox m_pPartnerSearch;

  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CComboBox m_pStorage;
  public CTextBox m_pSourceDocument;
  public CTextBox m_pOrderNumber;
  public CTextBox m_pReceiptNumber;
  public CCheckBox m_pAuthorizedRecipient;
  public CDateTimePicker m_pCreated;

  public CTextBox m_pSuperDiscount;
  public decimal m_iSuperDiscount;
  
  public CTextBox m_pDocumentExpenses;
  public decimal m_iDocumentExpenses;
  
  public CTextBox m_pDocumentInputTotalNett;
  public decimal m_iDocumentInputTotalNett;
  


  //items

  public CButton m_pImport;
  public CComboBox m_pImportType;

  public CTextBox m_pItemSearch;

  public CTextBox m_pAmount;

  public CComboBox m_pInputTaxPercent;
  public CTextBox m_pInputTaxValue;
  public CTextBox m_pInputTaxTotal;

  public CTextBox m_pInputOriginalValueNett;
  public CTextBox m_pInputOriginalTotalNett;
  public CTextBox m_pInputDiscount;
  public CTextBox m_pInputDiscountValue;
  public CTextBox m_pInputDiscountTotal;
  public CTextBox m_pInputValueNett;
  public CTextBox m_pInputTotalNett;

  public CTextBox m_pMargin;
  public CTextBox m_pMarginValue;
  public CTextBox m_pMarginTotal;
  public CTextBox m_pValueNett;
  public CTextBox m_pTotalNett;
  public CTextBox m_pValue;
  public CTextBox m_pTotal;

  public CTextBox m_pOutputTaxPercent;
  public CTextBox m_pOutputTaxValue;
  public CTextBox m_pOutputTaxTotal;
  
  public CDataGridView m_pDataGrid;
  public CButton m_pLoadItems;



  public CDataGridViewComparer m_pComparer;
	public Hashtable m_pOffices;
	public CTextBox m_pNotice;
  
  public bool m_bWholeSale = true;

  public bool m_bMarginChanged;
  public bool m_bValueChanged;
  public bool m_bValueNettChanged;
  public bool m_bInputDiscountChanged;
  public bool m_bInputTotalNettChanged;

  public CTextBox m_pDocumentExpensesSummary;
  public CTextBox m_pDocumentInputOriginalTotalNettSummary;
  public CTextBox m_pDocumentInputTotalNettSummary;
  public CTextBox m_pDocumentInputTotalNettWithoutExpensesSummary;
  public CTextBox m_pDocumentInputTaxTotalSummary;
  public CTextBox m_pDocumentMarginTotalSummary;
  public CTextBox m_pDocumentTotalSummary;

  public CButton m_pSubmit;

	/// <summary>
	/// Each field is a boxed decimal, or null when its inputs were missing.
	/// </summary>
	public class TAcceptanceInputValues {
		public ValueType m_iInputOriginalTotalNett;
		public ValueType m_iInputTotalNett;
		public ValueType m_iInputTaxValue;
		public ValueType m_iInputTaxTotal;
		public ValueType m_iInputValueNett;
		public ValueType m_iInputDiscountValue;
		public ValueType m_iInputDiscountTotal;
		public ValueType m_iInputOriginalValue;
		public ValueType m_iInputOriginalTotal;
		public ValueType m_iInputValue;
		public ValueType m_iInputTotal;
		public ValueType m_iExpensesTotal;
	}

  public class TAcceptanceOutputValues {
    public ValueType m_iMargin;
    public ValueType m_iMarginValue;
    public ValueType m_iMarginTotal;
    public ValueType m_iValueNett;
    public ValueType m_iValue;
    public ValueType m_iTotalNett;
    public ValueType m_iOutputTaxValue;
    public ValueType m_iOutputTaxTotal;
    public ValueType m_iTotal;
  }

  public class TDocument {
    public ValueType m_iComputer;
    public ValueType m_iSequence;
  }

  public class THeader {
    public ValueType m_iOffice;
    public ValueType m_iPartner;

    public string m_sSourceDocument;

    public ValueType m_iSourceComputer;
    public ValueType m_iSourceSequence;

    public ValueType m_pCreated;
    
    public ValueType m_iStorage;
  }

  public class TItem {
    public ValueType m_iItem;
    public string m_sCipher;
    public ValueType m_iAmount;
		
		public ValueType m_iInputOriginalValueNett;
    public ValueType m_iInputOriginalValue;
    public ValueType m_iInputOriginalTotalNett;
    public ValueType m_iInputOriginalTotal;
    public ValueType m_iInputTaxPercent;
    public ValueType m_iInputTaxTotal;
    public ValueType m_iInputDiscount;
    public ValueType m_iInputDiscountTotal;
    public ValueType m_iInputValueNett;
    public ValueType m_iInputValue;
    public ValueType m_iInputTotalNett;
    public ValueType m_iInputTotal;
  }

  private void InitializeInstance() {
    string sErrorText;

    try {
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Derives per-unit and total input figures from the original net price, the line discount, the
  /// super discount and the document expenses. Any figure whose inputs are null stays null. Every
  /// non-null argument must box a decimal, because a boxed int fails the unboxing cast and lands in
  /// the catch.
  /// </summary>
  public static TAcceptanceInputValues CalculateAcceptanceInputValues(ValueType iAmount, ValueType iInputTaxPercent, ValueType iInputOriginalValueNett, ValueType iInputDiscount, ValueType iDocumentExpenses, ValueType iSuperDiscount, ValueType iDocumentInputTotalNett) {
    decimal iHundred = 100;
    decimal iZero = 0;

    string sErrorText;
    ValueType iCorrectedInputValueNett;
    ValueType iExpensesTotal = null;

    try {
			// round numbers

			if (iAmount != null) { iAmount = decimal.Round((decimal) iAmount, 4); }

			//correcting InputValueNett for discounts and for expenses

			iCorrectedInputValueNett = null;
			// Without an original net value the corrected value stays null, and so does every
			// result that depends on it.
			if (iInputOriginalValueNett != null) {
				iCorrectedInputValueNett = (decimal) iInputOriginalValueNett;
				if (iInputDiscount != null) {
					// The discount and the super discount compound rather than add. For 100 with
					// 10 and then 5 percent, the result is 90 and then 85.5, not 85.
					decimal iDiscountFactor = ((decimal)iCorrectedInputValueNett / iHundred) *(decimal)iInputDiscount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett - iDiscountFactor;
				}
				 // The super discount is taken from the value already reduced by the line
				 // discount.
				 if (iSuperDiscount != null) {
					decimal iSuperDiscountFactor = ((decimal)iCorrectedInputValueNett / iHundred) *(decimal)iSuperDiscount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett - iSuperDiscountFactor;
				}
				// Expenses are shared out by this line's share of the document's net input total.
				// The step is skipped when expenses, amount or document total is null or zero,
				// which also keeps the divisions below from dividing by zero. Example: a corrected
				// value of 85.5 with amount 2 gives a line total of 171. Against a document total
				// of 1000 that is a factor of 17.1, so expenses of 50 give 8.55 for the line,
				// 4.275 per unit, and a corrected value of 89.775.
				if (iDocumentExpenses != null && (decimal)iDocumentExpenses != iZero && iAmount != null && (decimal)iAmount != iZero && iDocumentInputTotalNett != null && (decimal)iDocumentInputTotalNett != iZero) {
					decimal iCorrectedInputTotalNett = (decimal)iCorrectedInputValueNett * (decimal)iAmount;
					decimal iDistributionFactor = iCorrectedInputTotalNett * iHundred / (decimal)iDocumentInputTotalNett;
					iExpensesTotal = decimal.Round(iDistributionFactor * (decimal)iDocumentExpenses /iHundred,2);
					// The per-unit share is not rounded, so the corrected value can carry more
					// than two decimals into the tax and total steps.
					ValueType iExpensesValue = (decimal)iExpensesTotal /(decimal) iAmount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett + (decimal)iExpensesValue;
				}
			}

			// calculate input totalnetts

			ValueType iInputOriginalTotalNett = null;
			if (iInputOriginalValueNett != null && iAmount != null) {
				// The original total is built from the uncorrected value, so it holds no discounts
				// and no expenses.
				iInputOriginalTotalNett = (decimal)iInputOriginalValueNett * (decimal)iAmount;
				iInputOriginalTotalNett = decimal.Round((decimal)iInputOriginalTotalNett, 2);
			}

			// calculate input taxvalue

			ValueType iInputTaxValue = null;
			if (iInputTaxPercent != null && iCorrectedInputValueNett != null) {
				// Tax is taken on the corrected value, so it already includes the discounts and
				// the share of expenses.
				iInputTaxValue = ((decimal)iCorrectedInputValueNett / iHundred) * (decimal)iInputTaxPercent;
				iInputTaxValue = decimal.Round((decimal)iInputTaxValue, 2);
			}

			// calculate input totalnett

			ValueType iInputTotalNett = null;
			if (iCorrectedInputValueNett != null && iAmount != null) {
				iInputTotalNett = (decimal)iCorrectedInputValueNett * (decimal)iAmount;
				iInputTotalNett = decimal.Round((decimal)iInputTotalNett, 2);
			}

			// calculate input tax total

			ValueType iInputTaxTotal = null;
			if (iInputTaxPercent != null && iInputTotalNett != null) {
				iInputTaxTotal = ((decimal)iInputTotalNett / iHundred) * (decimal)iInputTaxPercent;
				iInputTaxTotal = decimal.Round((decimal)iInputTaxTotal, 2);
			}

			//calculate discount value

			ValueType iInputDiscountValue = null;
			if (iInputOriginalValueNett != null && iCorrectedInputValueNett != null) {
				// Expenses were added to the corrected value, so this difference nets discounts
				// against expenses. It is negative when the expenses outweigh the discounts.
				iInputDiscountValue = (decimal)iInputOriginalValueNett - (decimal)iCorrectedInputValueNett;
			}

			ValueType iInputDiscountTotal = null;
			if (iInputOriginalTotalNett != null && iInputTotalNett != null) {
				iInputDiscountTotal = (decimal)iInputOriginalTotalNett - (decimal)iInputTotalNett;
			}

			// calculate input original values with tax

			ValueType iInputOriginalValue = null;
			if (iInputOriginalValueNett != null && iInputTaxPercent != null) {
				decimal iOriginalFactor = iHundred + (decimal)iInputTaxPercent;
				iInputOriginalValue = decimal.Round((decimal)iInputOriginalValueNett / iHundred * iOriginalFactor, 2);
			}

			ValueType iInputOriginalTotal = null;
			if (iInputOriginalTotalNett != null && iInputTaxPercent != null) {
				decimal iOriginalFactor = iHundred + (decimal)iInputTaxPercent;
				iInputOriginalTotal = decimal.Round((decimal)iInputOriginalTotalNett / iHundred * iOriginalFactor, 2);
			}

			// calculate input values with tax

			ValueType iInputValue = null;
			if (iCorrectedInputValueNett != null && iInputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iInputTaxPercent;
				iInputValue = decimal.Round((decimal)iCorrectedInputValueNett / iHundred * iFactor, 2);
			}

			ValueType iInputTotal = null;
			if (iInputTotalNett != null && iInputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iInputTaxPercent;
				iInputTotal = decimal.Round((decimal)iInputTotalNett / iHundred * iFactor, 2);
			}
		
			// create structure

			TAcceptanceInputValues pAcceptanceInputValues = new TAcceptanceInputValues {
				m_iInputOriginalTotalNett = iInputOriginalTotalNett,
				m_iInputTotalNett = iInputTotalNett,
				m_iInputTaxValue = iInputTaxValue,
				m_iInputTaxTotal = iInputTaxTotal,
				m_iInputValueNett = iCorrectedInputValueNett,
				m_iInputDiscountValue = iInputDiscountValue,
				m_iInputDiscountTotal = iInputDiscountTotal,
				m_iInputOriginalValue = iInputOriginalValue,
				m_iInputOriginalTotal = iInputOriginalTotal,
				m_iInputValue = iInputValue,
				m_iInputTotal = iInputTotal,
				m_iExpensesTotal = iExpensesTotal
			};

			return pAcceptanceInputValues;
      
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		// After an error every field of the returned structure is null.
		return new TAcceptanceInputValues();
	}

	/// <summary>
	/// Works forwards from a net selling price. Example: net 10 at 22 percent gives a gross of
	/// 12.20 and tax of 2.20. Against an input net of 8 the margin is 25 percent.
	/// </summary>
	public static TAcceptanceOutputValues CalculateAcceptanceOutputValuesNett(ValueType iAmount, ValueType iInputValueNett, ValueType iInputTotalNett, ValueType iValueNett, ValueType iOutputTaxPercent) {
		decimal iHundred = 100;
		decimal iZero = 0;
		string sErrorText;

		try {
			// calculate value with tax

			ValueType iValue = null;
			if (iValueNett != null && iOutputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				iValue = decimal.Round((decimal)iValueNett / iHundred * iFactor, 2);
			}

			// calculate tax value

			ValueType iOutputTaxValue = null;
			if (iValue != null && iValueNett != null) {
				iOutputTaxValue = decimal.Round((decimal)iValue - (decimal)iValueNett, 2);
			}

			// calculate total

			ValueType iTotalNett = null;
			if (iAmount != null && iValueNett != null) {
				iTotalNett = decimal.Round((decimal)iAmount * (decimal)iValueNett, 2);
			}

			// calculate total with tax

			ValueType iTotal = null;
			if (iTotalNett != null && iOutputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				iTotal = decimal.Round((decimal)iTotalNett / iHundred * iFactor, 2);
			}

			// calculate total tax

			ValueType iOutputTaxTotal = null;
			if (iTotal != null && iTotalNett != null) {
				iOutputTaxTotal = decimal.Round((decimal)iTotal - (decimal)iTotalNett, 2);
			}

			// calculate margin value/total

			ValueType iMarginValue = null;
			if (iValueNett != null && iInputValueNett != null) {
				iMarginValue = (decimal)iValueNett - (decimal)iInputValueNett;
			}

			ValueType iMarginTotal = null;
			if (iTotalNett != null && iInputTotalNett != null) {
				iMarginTotal = (decimal)iTotalNett - (decimal)iInputTotalNett;
			}

			// calculate margin

			ValueType iMargin = null;
			// The margin is a markup on the input price. A zero input price yields a margin of 0
			// instead of a division by zero.
			if (iInputValueNett != null && iValueNett != null) {
				if ((decimal)iInputValueNett == iZero) {
					iMargin = iZero;
				} else {
					iMargin = decimal.Round((decimal)iValueNett * iHundred / (decimal)iInputValueNett - iHundred, 2);
				}
			} else if (iInputTotalNett != null && iTotalNett != null) {
        if ((decimal)iInputTotalNett == iZero) {
          iMargin = iZero;
        } else {
					iMargin = decimal.Round((decimal)iTotalNett * iHundred / (decimal)iInputTotalNett - iHundred, 2);
				}
			}

			// create structure

			TAcceptanceOutputValues pAcceptanceOutputValues = new TAcceptanceOutputValues {
				m_iMargin = iMargin,
				m_iMarginValue = iMarginValue,
				m_iMarginTotal = iMarginTotal,
				m_iValueNett = iValueNett,
				m_iValue = iValue,
				m_iTotalNett = iTotalNett,
				m_iOutputTaxValue = iOutputTaxValue,
				m_iOutputTaxTotal = iOutputTaxTotal,
				m_iTotal = iTotal
			};

			return pAcceptanceOutputValues;
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		return new TAcceptanceOutputValues();
	}

	/// <summary>
	/// Works backwards from a gross selling price. The totals are derived from the gross total and
	/// not from the rounded net value, so total net plus tax total always equals the gross total.
	/// </summary>
	public static TAcceptanceOutputValues CalculateAcceptanceOutputValues(ValueType iAmount, ValueType iInputValueNett, ValueType iInputTotalNett, ValueType iValue, ValueType iOutputTaxPercent) {
		decimal iHundred = 100;
		decimal iZero = 0;
		string sErrorText;

		try {
			// round numbers

			ValueType iValueNett = null;
			ValueType iOutputTaxValue = null;
			ValueType iTotalNett = null;
			ValueType iTotal = null;
			ValueType iOutputTaxTotal = null;
			ValueType iMarginValue = null;
			ValueType iMarginTotal = null;
			ValueType iMargin = null;

			if (iValue != null) { iValue = decimal.Round((decimal)iValue, 2); }

			// calculate value

			if (iOutputTaxPercent != null && iValue != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				// Net is kept to four decimals so that converting it back to gross reproduces the
				// two-decimal price. Example: 12.20 at 22 percent gives 10.0000.
				iValueNett = decimal.Round((decimal)iValue / iFactor * iHundred, 4);
			}

			// calculate total

			if (iAmount != null && iValue != null) {
				iTotal = decimal.Round((decimal)iAmount * (decimal)iValue, 2);
			}

			// calculate tax value

			if (iValue != null && iValueNett != null) {
				// A non-null net value implies the tax percent was non-null, so the cast here
				// cannot see null.
				iOutputTaxValue = decimal.Round((decimal)iValue / ((decimal)iOutputTaxPercent + iHundred) * (decimal)iOutputTaxPercent, 2);
			}

			// calculate tax total

			if (iOutputTaxPercent != null && iTotal != null) {
				// The tax is extracted from the gross total. Example: amount 3 at 12.20 gives
				// 36.60, the tax is 36.60 / 122 * 22 = 6.60, and the net total is 30.00.
				iOutputTaxTotal = decimal.Round((decimal)iTotal / ((decimal)iOutputTaxPercent + iHundred) * (decimal)iOutputTaxPercent, 2);
			}

			// calculate total net

			if (iTotal != null && iOutputTaxTotal != null) {
				iTotalNett = (decimal)iTotal - (decimal)iOutputTaxTotal;
			}

			// calculate margin value/total

			if (iValueNett != null && iInputValueNett != null) {
				iMarginValue = (decimal)iValueNett - (decimal)iInputValueNett;
			}

			if (iTotalNett != null && iInputTotalNett != null) {
				iMarginTotal = (decimal)iTotalNett - (decimal)iInputTotalNett;
			}

			// calculate margin

			if (iInputValueNett != null && iValueNett != null) {
				if ((decimal)iInputValueNett == iZero) {
					iMargin = iZero;
				} else {
					iMargin = decimal.Round((decimal)iValueNett * iHundred / (decimal)iInputValueNett - iHundred, 2);
				}
			} else if (iInputTotalNett != null && iTotalNett != null) {
        if ((decimal)iInputTotalNett == iZero) {
          iMargin = iZero;
        } else {
					iMargin = decimal.Round((decimal)iTotalNett * iHundred / (decimal)iInputTotalNett - iHundred, 2);
				}
			}

			// create structure

			TAcceptanceOutputValues pAcceptanceOutputValues = new TAcceptanceOutputValues {
				m_iMargin = iMargin,
				m_iMarginValue = iMarginValue,
				m_iMarginTotal = iMarginTotal,
				m_iValueNett = iValueNett,
				m_iValue = iValue,
				m_iTotalNett = iTotalNett,
				m_iOutputTaxValue = iOutputTaxValue,
				m_iOutputTaxTotal = iOutputTaxTotal,
				m_iTotal = iTotal
			};

			return pAcceptanceOutputValues;
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		return new TAcceptanceOutputValues();
	}

  /// <summary>
  /// The window is created once on first access and then reused. If the constructor throws, the
  /// error is reported and null is returned.
  /// </summary>
  public static CWndAddAcceptance Instance {
    get {
	    string sErrorText;

      try {
        if (m_pInstance == null) {
          m_pInstance = new CWndAddAcceptance();
        }
      } catch (Exception pException) {
        sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sErrorText);
        CDebug.Write(sErrorText);
        CDebug.SendMail("Debug report", sErrorText);
        CDebug.Show(sErrorText, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  public void InitializePartner() {
    string sErrorText;

    try {
      m_pXmlPartner = null;

      // Events are switched off around the assignment, so setting the text from code does not run
      // the search box's own handlers.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      ((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
      ((Label)m_pLayout["pPartner[Address]"].Label).Text = "";

      if (m_iPartner != null) {
        CCommunicationDocument pRequest = new CCommunicationDocument();

        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
        
        pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
        
        CCommunicationDocument pResponse = (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument);

        m_pXmlPartner = pResponse["Packet"]["Partner"];

        // An unknown partner aborts the window, and the screen is not initialized.
        if (m_pXmlPartner == null) {
          CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "4E047863", "Partner v šifrantu ne obstaja."), CDebug.Error);
          DialogResult = DialogResult.Abort;
          return;
        }

        // Each attribute must be present. A missing one gives a null reference that ends in the
        // catch, leaving the labels partly filled.
        string sTitle = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sTitle"].Value) as string;
        string sAddress = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sAddress"].Value) as string;
        string sCity = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sCity"].Value) as string;

        m_pPartnerSearch.m_bEventsDisabled = true;
        m_pPartnerSearch.m_pValue = sTitle;
        m_pPartnerSearch.m_bEventsDisabled = false;
        
        ((Label)m_pLayout["pPartner[Id]"].Label).Text = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sId"].Value) as string;

        ((Label)m_pLayout["pPartner[Address]"].Label).Text = sAddress + ", " + sCity;
      }

      // This also runs when no partner is set, so the screen is refreshed with the cleared fields.
      InitializeScreen();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public bool UpdateDocument() {
    string sErrorText;

    try {
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }

    // The parameterless form always delegates with both values null.
    return UpdateDocument((ValueType) null, (ValueType) null);
  }

  public static void DeleteDocument(int iComputer, int iSequence) {
    string sErrorText;

    try {
      CCommunicationDocument pRequest = new CCommunicationDocument();

      pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteDocument"));

      pRequest["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
      pRequest["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));

      // The server's response is not inspected. Only an exception reaches the user, through the
      // catch.
      CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public void OnLoad(object a, EventArgs b)
  {
    string sErrorText;

    const decimal iZero = (decimal) 0;

    try
    {
      InitializeImportTypes();
      
      m_pComparer = null;

      m_pCompany.m_pValue = null;
      m_pOffice.m_pValue = null;
      m_pStorage.m_pValue = null;

      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;
      m_iPartner = null;

      m_iItem = null;
      m_pItemSearch.m_bEventsDisabled = true;
      m_pItemSearch.m_pValue = null;
      m_pItemSearch.m_bEventsDisabled = false;

      m_pDataGrid.Rows.Clear();
      
      m_pSourceDocument.m_pValue = null;
      m_pOrderNumber.m_pValue = null;
      m_pReceiptNumber.m_pValue = null;
      m_pAuthorizedRecipient.m_pValue = null;
			
			DateTime iNow = DateTime.Now;
			m_pCreated.Value = iNow;

			// Both the stored value and its text box are reset to zero.
			m_iSuperDiscount = iZero;
      m_pSuperDiscount.m_pValue = new decimal(0);
			
			m_iDocumentExpenses = iZero;
      m_pDocumentExpenses.m_pValue = new decimal(0);
			
			m_iDocumentInputTotalNett = iZero;
      m_pDocumentInputTotalNett.m_pValue = new decimal(0);

      // When a source document is given, item entry stays hidden until its items are loaded
      // through the load button.
      if (m_iSourceComputer != null && m_iSourceSequence != null) {
        m_pLayout["pItemContainer"].m_bVisible = false;
        m_pLayout["pLoadItemsContainer"].m_bVisible = true;
      } else {
        m_pLayout["pItemContainer"].m_bVisible = true;
        m_pLayout["pLoadItemsContainer"].m_bVisible = false;
      }

      m_pNotice.m_pValue = null;

      

      InitializeCompanies();
      InitializeOffices();
      InitializeStorages();
      InitializeInputTaxes();
      InitializeItem();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public void OnGotFocus(object a, EventArgs b) {
    string sErrorText;

    try {
      // Each flag is cleared when its field gains focus, so a set flag means the field was edited
      // since focus arrived.
      if (a == m_pMargin) {
        m_bMarginChanged = false;
      }

      if (a == m_pValue) {
        m_bValueChanged = false;
      }

      if (a == m_pValueNett) {
        m_bValueNettChanged = false;
      }

      if (a == m_pInputDiscount) {
        m_bInputDiscountChanged = false;
      }

      if (a == m_pInputTotalNett) {
        m_bInputTotalNettChanged = false;
      }
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public override void OnSubmit(object a, EventArgs b) {
    string sErrorText;

    try {
      if (a == m_pImport) {
        if (m_pImportType.m_pValue == null) {
          CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2E76", "Tip uvoza ni izbran."), CDebug.Error);
          return;
        }

        string sImportType = m_pImportType.m_pValue as string;

        // An import type other than these two is silently ignored.
        if (sImportType == "ImportCsv") {
          ImportCsv();
        } else if (sImportType == "ImportTSMobile") {
          ImportTSMobile();
        } 
      }

      if (a == m_pLoadItems) {
        // If loading fails, this returns before base.OnSubmit runs, and item entry stays hidden.
        if (m_iSourceComputer != null && m_iSourceSequence != null && !ImportDocument((int) m_iSourceComputer, (int) m_iSourceSequence)) {
          return;
        }
        
        m_pLayout["pItemContainer"].m_bVisible = true;
        m_pLayout["pLoadItemsContainer"].m_bVisible = false;
      }

      // This runs for every sender, including the import button.
      base.OnSubmit(a, b);


    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public void OnResize(object a, EventArgs b) {
    string sErrorText;

    try {
      bool bMaximized = WindowState == FormWindowState.Maximized;

      COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

      // The size is stored only in the normal state, so restoring a maximized window brings back
      // the last normal size.
      if (bMaximized == false) {
        COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("iWidth", CXml.ObjToXml(Width));
        COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("iHeight", CXml.ObjToXml(Height));
      }

      // Options are written out on every resize event.
      COptions.SaveOptions();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  protected override void Dispose(bool bDisposing) {
    if (bDisposing) {
      try {
        InitializeInstance();
      } finally {
        // Base disposal runs even when the instance cleanup throws.
        base.Dispose(true);
      }
    } else {
      base.Dispose(false);
    }
  }
}
