-- Stand-in for MYOB's ODBC driver and company file (AFM stubs/Myob): the company file's schema, not MYOB's.
-- A MYOB AccountRight company file is, here, a SQLite database: the tables and columns that AFM reads (declared types give
-- the .NET types AFM casts to through the SQLite ODBC driver: INTEGER Int32, SMALLINT Int16, DOUBLE Double, DATE DateTime,
-- VARCHAR String; dates stored ISO; no NOT NULL, so LEFT JOINed columns stay nullable), the views that the 2011 driver branch
-- reads, and the Import_* tables whose triggers do what MYOB's import does. setup.sh builds a company file from this file
-- and sample.sql.

-- ---- Cards ----
CREATE TABLE Customers(CardRecordID INTEGER, CardIdentification VARCHAR(15), Name VARCHAR(52), LastName VARCHAR(52),
  FirstName VARCHAR(20), IsIndividual VARCHAR(1), IsInactive VARCHAR(1), CurrencyID INTEGER, TermsID INTEGER, CreditLimit DOUBLE,
  CurrentBalance DOUBLE, OnHold VARCHAR(1), Picture VARCHAR(255), Notes VARCHAR(255), Identifiers VARCHAR(26), CustomList1ID INTEGER,
  CustomList2ID INTEGER, CustomList3ID INTEGER, CustomField1 VARCHAR(30), CustomField2 VARCHAR(30), CustomField3 VARCHAR(30));
CREATE TABLE Suppliers(CardRecordID INTEGER, CardIdentification VARCHAR(15), Name VARCHAR(52), LastName VARCHAR(52),
  FirstName VARCHAR(20), IsIndividual VARCHAR(1), IsInactive VARCHAR(1), CurrencyID INTEGER, TermsID INTEGER, CreditLimit DOUBLE,
  CurrentBalance DOUBLE, Picture VARCHAR(255), Notes VARCHAR(255), Identifiers VARCHAR(26), CustomList1ID INTEGER,
  CustomList2ID INTEGER, CustomList3ID INTEGER, CustomField1 VARCHAR(30), CustomField2 VARCHAR(30), CustomField3 VARCHAR(30));
-- EmployeeID and CardRecordID hold the same number: LoadSale joins Sales.SalesPersonID on EmployeeID, the caches on CardRecordID.
CREATE TABLE Employees(EmployeeID INTEGER, CardRecordID INTEGER, Name VARCHAR(52), LastName VARCHAR(52),
  FirstName VARCHAR(20), IsInactive VARCHAR(1));
-- Record IDs are shared by all cards.
CREATE VIEW AllCards AS SELECT CardRecordID FROM Customers UNION ALL SELECT CardRecordID FROM Suppliers
  UNION ALL SELECT CardRecordID FROM Employees UNION ALL SELECT 0;
CREATE TABLE Address(CardRecordID INTEGER, Location INTEGER, StreetLine1 VARCHAR(255), StreetLine2 VARCHAR(255),
  StreetLine3 VARCHAR(255), StreetLine4 VARCHAR(255), City VARCHAR(255), State VARCHAR(255), Postcode VARCHAR(10),
  Country VARCHAR(255), Phone1 VARCHAR(21), Phone2 VARCHAR(21), Phone3 VARCHAR(21), Fax VARCHAR(21), Email VARCHAR(255),
  WWW VARCHAR(255), ContactName VARCHAR(25), Salutation VARCHAR(15));
CREATE TABLE Currency(CurrencyID INTEGER, CurrencyCode VARCHAR(3), CurrencyName VARCHAR(20), ExchangeRate DOUBLE,
  CurrencySymbol VARCHAR(3), DigitGroupingSymbol VARCHAR(1), NumberDigitsInGroup INTEGER, DecimalPlaces INTEGER,
  DecimalPlaceSymbol VARCHAR(1), SymbolPosition VARCHAR(20), NegativeFormat VARCHAR(30), UseLeadingZero VARCHAR(1));
CREATE TABLE Terms(TermsID INTEGER, TermsOfPaymentID VARCHAR(4), BalanceDueDays INTEGER, BalanceDueDate INTEGER);
CREATE TABLE TermsOfPayment(TermsOfPaymentID VARCHAR(4), Description VARCHAR(50));

-- ---- Sales (Date and InvoiceDate both hold the sale date) ----
CREATE TABLE Sales(SaleID INTEGER, CardRecordID INTEGER, InvoiceNumber VARCHAR(8), CustomerPONumber VARCHAR(20),
  Date DATE, InvoiceDate DATE, ShipToAddressLine1 VARCHAR(255), ShipToAddressLine2 VARCHAR(255), ShipToAddressLine3 VARCHAR(255),
  ShipToAddressLine4 VARCHAR(255), ShippingMethodID INTEGER, TaxExclusiveFreight DOUBLE, TaxInclusiveFreight DOUBLE,
  FreightTaxCodeID INTEGER, TotalLines DOUBLE, TotalTax DOUBLE, TotalPaid DOUBLE, TotalCredits DOUBLE, TotalDiscounts DOUBLE,
  OutstandingBalance DOUBLE, InvoiceTypeID VARCHAR(1), InvoiceStatusID VARCHAR(2), SalesPersonID INTEGER, Memo VARCHAR(255),
  Comment VARCHAR(255), PromisedDate DATE, ReferralSourceID INTEGER, IsTaxInclusive VARCHAR(1), IsPrinted VARCHAR(1),
  InvoiceDeliveryID VARCHAR(1), CostCentreID INTEGER, CurrencyID INTEGER);
CREATE TABLE SaleLines(SaleLineID INTEGER, SaleID INTEGER, LineNumber INTEGER, Description VARCHAR(255),
  TaxInclusiveAmount DOUBLE, JobID INTEGER);
CREATE TABLE ItemSaleLines(ItemSaleLineID INTEGER, SaleLineID INTEGER, SaleID INTEGER, LineNumber INTEGER,
  Description VARCHAR(255), TaxExclusiveTotal DOUBLE, TaxInclusiveTotal DOUBLE, TaxCodeID INTEGER, JobID INTEGER, LocationID INTEGER,
  Quantity DOUBLE, ItemID INTEGER, Discount DOUBLE, TaxExclusiveUnitPrice DOUBLE, TaxInclusiveUnitPrice DOUBLE);
CREATE TABLE MiscSaleLines(MiscSaleLineID INTEGER, SaleLineID INTEGER, SaleID INTEGER, LineNumber INTEGER,
  Description VARCHAR(255), TaxExclusiveAmount DOUBLE, TaxInclusiveAmount DOUBLE, TaxCodeID INTEGER, JobID INTEGER, AccountID INTEGER);
CREATE TABLE ProfessionalSaleLines(ProfessionalSaleLineID INTEGER, SaleLineID INTEGER, SaleID INTEGER,
  LineNumber INTEGER, Description VARCHAR(255), TaxExclusiveAmount DOUBLE, TaxInclusiveAmount DOUBLE, TaxCodeID INTEGER,
  JobID INTEGER, AccountID INTEGER, LineDate DATE);
CREATE TABLE ServiceSaleLines(ServiceSaleLineID INTEGER, SaleLineID INTEGER, SaleID INTEGER, LineNumber INTEGER,
  Description VARCHAR(255), TaxExclusiveAmount DOUBLE, TaxInclusiveAmount DOUBLE, TaxCodeID INTEGER, JobID INTEGER, AccountID INTEGER);
CREATE TABLE TimeBillingSaleLines(TimeBillingSaleLineID INTEGER, SaleLineID INTEGER, SaleID INTEGER,
  LineNumber INTEGER, Notes VARCHAR(255), TaxExclusiveAmount DOUBLE, TaxInclusiveAmount DOUBLE, TaxCodeID INTEGER, JobID INTEGER,
  HoursUnits DOUBLE, TaxExclusiveRate DOUBLE, TaxInclusiveRate DOUBLE, ActivityID INTEGER, EstimatedCost DOUBLE, LineDate DATE,
  LocationID INTEGER);

-- ---- Purchases ----
CREATE TABLE Purchases(PurchaseID INTEGER, CardRecordID INTEGER, Date DATE, PurchaseNumber VARCHAR(8),
  SupplierInvoiceNumber VARCHAR(20), TotalPaid DOUBLE, OutstandingBalance DOUBLE, TotalLines DOUBLE, TotalTax DOUBLE,
  PurchaseStatusID VARCHAR(2), CurrencyID INTEGER);
CREATE TABLE PurchaseLines(PurchaseLineID INTEGER, PurchaseID INTEGER, Description VARCHAR(255),
  TaxInclusiveAmount DOUBLE, JobID INTEGER);
CREATE TABLE ItemPurchaseLines(PurchaseLineID INTEGER, Quantity DOUBLE, ItemID INTEGER);

-- ---- Items and lists ----
CREATE TABLE Items(ItemID INTEGER, ItemName VARCHAR(30), ItemNumber VARCHAR(30), ItemDescription VARCHAR(255),
  UseDescription VARCHAR(1), IsInactive VARCHAR(1), SellOnOrder DOUBLE, PurchaseOnOrder DOUBLE, QuantityOnHand DOUBLE,
  BaseSellingPrice DOUBLE, PriceIsInclusive VARCHAR(1), SellTaxCodeID INTEGER, ItemIsInventoried VARCHAR(1), ItemIsSold VARCHAR(1));
CREATE TABLE ItemLocations(ItemLocationID INTEGER, ItemID INTEGER, LocationID INTEGER, QuantityOnHand DOUBLE,
  SellOnOrder DOUBLE, PurchaseOnOrder DOUBLE);
CREATE TABLE Locations(LocationID INTEGER, IsInactive VARCHAR(1), LocationIdentification VARCHAR(10), LocationName VARCHAR(30));
CREATE TABLE TaxCodes(TaxCodeID INTEGER, TaxCode VARCHAR(3), TaxCodeTypeID VARCHAR(2), TaxCodeDescription VARCHAR(30),
  TaxPercentageRate DOUBLE, TaxThreshold DOUBLE);
CREATE TABLE CostCentres(CostCentreID INTEGER, CostCentreIdentification VARCHAR(15), CostCentreName VARCHAR(30), IsInactive VARCHAR(1));
CREATE TABLE ShippingMethods(ShippingMethodID INTEGER, ShippingMethod VARCHAR(20));
CREATE TABLE ReferralSources(ReferralSourceID INTEGER, Description VARCHAR(30));
CREATE TABLE PaymentMethods(PaymentMethodID INTEGER, PaymentMethod VARCHAR(20), MethodType VARCHAR(30));
CREATE TABLE Jobs(JobID INTEGER, JobNumber VARCHAR(15), JobName VARCHAR(25), IsHeader VARCHAR(1));
CREATE TABLE Activities(ActivityID INTEGER, ActivityNumber VARCHAR(30), ActivityName VARCHAR(30), TaxCodeID INTEGER, IsInactive VARCHAR(1));
CREATE TABLE Accounts(AccountID INTEGER, AccountNumber VARCHAR(6), AccountName VARCHAR(30), TaxCodeID INTEGER, IsInactive VARCHAR(1));
CREATE TABLE CustomLists(CustomListID INTEGER, CustomListText VARCHAR(30), CustomListNumber SMALLINT);
CREATE TABLE DataFileInformation(CompanyName VARCHAR(50), Email VARCHAR(255), SerialNumber VARCHAR(20), UseCostCentres VARCHAR(1));
CREATE TABLE ImportErrors(ImportErrorID INTEGER, Description VARCHAR(255));
CREATE TABLE ImportWarnings(ImportWarningID INTEGER, Description VARCHAR(255));
CREATE TABLE InternalODBCErrors(NativeErrorNumber INTEGER, Description VARCHAR(255));

-- ---- The 2011 driver's names (MYOB_AccountRight_2011) ----
CREATE VIEW SalesInvoices AS SELECT * FROM Sales;
CREATE VIEW ItemSaleInvoiceLines AS SELECT SaleID, SaleLineID, LineNumber, Description, TaxExclusiveTotal,
  TaxInclusiveTotal - TaxExclusiveTotal AS TaxAmount, TaxCodeID, JobID, LocationID, Quantity, ItemID FROM ItemSaleLines;
CREATE VIEW ServiceSaleInvoiceLines AS SELECT * FROM ServiceSaleLines;
CREATE VIEW PurchaseBills AS SELECT PurchaseID, CardRecordID, Date AS PurchaseDate, PurchaseNumber, SupplierInvoiceNumber,
  TotalPaid, OutstandingBalance, TotalLines, TotalTax, PurchaseStatusID, CurrencyID FROM Purchases;
CREATE VIEW ItemPurchaseInvoiceLines AS SELECT PurchaseLines.PurchaseID, PurchaseLines.PurchaseLineID, PurchaseLines.Description,
  PurchaseLines.TaxInclusiveAmount, PurchaseLines.JobID, ItemPurchaseLines.Quantity, ItemPurchaseLines.ItemID
  FROM PurchaseLines INNER JOIN ItemPurchaseLines ON PurchaseLines.PurchaseLineID = ItemPurchaseLines.PurchaseLineID;
CREATE VIEW Categories AS SELECT CostCentreID AS CategoryID, CostCentreIdentification AS CategoryIdentification,
  CostCentreName AS CategoryName, IsInactive FROM CostCentres;

-- ---- Import state: Batch counts INSERT statements into Import_*_Sales (bumped by the driver shim before each);
-- SaleBatch/SaleID: the sale made for the latest statement; CardRecordID: the card of the row being imported.
CREATE TABLE ImportState(Batch INTEGER, SaleBatch INTEGER, SaleID INTEGER, CardRecordID INTEGER);
INSERT INTO ImportState VALUES (0, 0, 0, 0);

-- ---- MYOB's import: cards ----
-- RecordID empty or 0 makes a new card, any other value updates that card.
CREATE TABLE Import_Customer_Cards(CoLastName, FirstName, RecordID, CardStatus, CurrencyCode,
  Address1AddressLine1, Address1AddressLine2, Address1AddressLine3, Address1AddressLine4, Address1City, Address1State, Address1Postcode, Address1Country, Address1Phone1, Address1Phone2, Address1Phone3, Address1Fax, Address1Email, Address1Website, Address1ContactName, Address1Salutation,
  Address2AddressLine1, Address2AddressLine2, Address2AddressLine3, Address2AddressLine4, Address2City, Address2State, Address2Postcode, Address2Country, Address2Phone1, Address2Phone2, Address2Phone3, Address2Fax, Address2Email, Address2Website, Address2ContactName, Address2Salutation,
  Address3AddressLine1, Address3AddressLine2, Address3AddressLine3, Address3AddressLine4, Address3City, Address3State, Address3Postcode, Address3Country, Address3Phone1, Address3Phone2, Address3Phone3, Address3Fax, Address3Email, Address3Website, Address3ContactName, Address3Salutation,
  Address4AddressLine1, Address4AddressLine2, Address4AddressLine3, Address4AddressLine4, Address4City, Address4State, Address4Postcode, Address4Country, Address4Phone1, Address4Phone2, Address4Phone3, Address4Fax, Address4Email, Address4Website, Address4ContactName, Address4Salutation,
  Address5AddressLine1, Address5AddressLine2, Address5AddressLine3, Address5AddressLine4, Address5City, Address5State, Address5Postcode, Address5Country, Address5Phone1, Address5Phone2, Address5Phone3, Address5Fax, Address5Email, Address5Website, Address5ContactName, Address5Salutation,
  Picture, Notes, Identifiers, CustomList1, CustomList2, CustomList3, CustomField1, CustomField2, CustomField3, CardID);
CREATE TABLE Import_Supplier_Cards(CoLastName, FirstName, RecordID, CardStatus, CurrencyCode,
  Address1AddressLine1, Address1AddressLine2, Address1AddressLine3, Address1AddressLine4, Address1City, Address1State, Address1Postcode, Address1Country, Address1Phone1, Address1Phone2, Address1Phone3, Address1Fax, Address1Email, Address1Website, Address1ContactName, Address1Salutation,
  Address2AddressLine1, Address2AddressLine2, Address2AddressLine3, Address2AddressLine4, Address2City, Address2State, Address2Postcode, Address2Country, Address2Phone1, Address2Phone2, Address2Phone3, Address2Fax, Address2Email, Address2Website, Address2ContactName, Address2Salutation,
  Address3AddressLine1, Address3AddressLine2, Address3AddressLine3, Address3AddressLine4, Address3City, Address3State, Address3Postcode, Address3Country, Address3Phone1, Address3Phone2, Address3Phone3, Address3Fax, Address3Email, Address3Website, Address3ContactName, Address3Salutation,
  Address4AddressLine1, Address4AddressLine2, Address4AddressLine3, Address4AddressLine4, Address4City, Address4State, Address4Postcode, Address4Country, Address4Phone1, Address4Phone2, Address4Phone3, Address4Fax, Address4Email, Address4Website, Address4ContactName, Address4Salutation,
  Address5AddressLine1, Address5AddressLine2, Address5AddressLine3, Address5AddressLine4, Address5City, Address5State, Address5Postcode, Address5Country, Address5Phone1, Address5Phone2, Address5Phone3, Address5Fax, Address5Email, Address5Website, Address5ContactName, Address5Salutation,
  Picture, Notes, Identifiers, CustomList1, CustomList2, CustomList3, CustomField1, CustomField2, CustomField3, CardID);

CREATE TRIGGER Import_Customer_Cards_Import BEFORE INSERT ON Import_Customer_Cards
BEGIN
  SELECT myob_error('Import error: the card has no name (CoLastName)') WHERE trim(coalesce(NEW.CoLastName, '')) = '';
  SELECT myob_error('Import error: no customer card has the record ID ' || NEW.RecordID)
    WHERE coalesce(CAST(NEW.RecordID AS INTEGER), 0) <> 0
      AND NOT EXISTS (SELECT 1 FROM Customers WHERE CardRecordID = CAST(NEW.RecordID AS INTEGER));
  SELECT myob_error('Import error: the currency code ' || NEW.CurrencyCode || ' is not in the currency list')
    WHERE coalesce(NEW.CurrencyCode, '') <> '' AND NOT EXISTS (SELECT 1 FROM Currency WHERE CurrencyCode = NEW.CurrencyCode);
  -- record ID empty or 0: a new card (next record ID), with new terms (C.O.D.)
  UPDATE ImportState SET CardRecordID = CASE WHEN coalesce(CAST(NEW.RecordID AS INTEGER), 0) <> 0
    THEN CAST(NEW.RecordID AS INTEGER) ELSE (SELECT max(CardRecordID) + 1 FROM AllCards) END;
  INSERT INTO Terms(TermsID, TermsOfPaymentID, BalanceDueDays, BalanceDueDate)
    SELECT (SELECT coalesce(max(TermsID), 0) + 1 FROM Terms), 'COD', 0, 0 FROM ImportState s
    WHERE NOT EXISTS (SELECT 1 FROM Customers WHERE CardRecordID = s.CardRecordID);
  INSERT INTO Customers(CardRecordID, TermsID, CreditLimit, CurrentBalance, OnHold, CurrencyID)
    SELECT s.CardRecordID, (SELECT max(TermsID) FROM Terms), 0, 0, 'N', (SELECT min(CurrencyID) FROM Currency) FROM ImportState s
    WHERE NOT EXISTS (SELECT 1 FROM Customers WHERE CardRecordID = s.CardRecordID);
  UPDATE Customers SET
    LastName = NEW.CoLastName, FirstName = coalesce(NEW.FirstName, ''),
    IsIndividual = CASE WHEN coalesce(NEW.FirstName, '') <> '' THEN 'Y' ELSE 'N' END,
    Name = CASE WHEN coalesce(NEW.FirstName, '') <> '' THEN NEW.CoLastName || ', ' || NEW.FirstName ELSE NEW.CoLastName END,
    CardIdentification = CASE WHEN coalesce(NEW.CardID, '') = '' THEN '*None' ELSE NEW.CardID END,
    IsInactive = CASE WHEN NEW.CardStatus = 'Y' THEN 'Y' ELSE 'N' END,
    CurrencyID = coalesce((SELECT CurrencyID FROM Currency WHERE CurrencyCode = NEW.CurrencyCode), CurrencyID),
    Picture = NEW.Picture, Notes = NEW.Notes, Identifiers = NEW.Identifiers,
    CustomField1 = NEW.CustomField1, CustomField2 = NEW.CustomField2, CustomField3 = NEW.CustomField3,
    CustomList1ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 1 AND (CustomListText = NEW.CustomList1 OR CustomListID = NEW.CustomList1)),
    CustomList2ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 2 AND (CustomListText = NEW.CustomList2 OR CustomListID = NEW.CustomList2)),
    CustomList3ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 3 AND (CustomListText = NEW.CustomList3 OR CustomListID = NEW.CustomList3))
  WHERE CardRecordID = (SELECT CardRecordID FROM ImportState);
  -- the five addresses (Location 1..5)
  DELETE FROM Address WHERE CardRecordID = (SELECT CardRecordID FROM ImportState);
  INSERT INTO Address(CardRecordID, Location, StreetLine1, StreetLine2, StreetLine3, StreetLine4, City, State, Postcode, Country,
      Phone1, Phone2, Phone3, Fax, Email, WWW, ContactName, Salutation)
    SELECT s.CardRecordID, 1, NEW.Address1AddressLine1, NEW.Address1AddressLine2, NEW.Address1AddressLine3, NEW.Address1AddressLine4, NEW.Address1City, NEW.Address1State, NEW.Address1Postcode, NEW.Address1Country, NEW.Address1Phone1, NEW.Address1Phone2, NEW.Address1Phone3, NEW.Address1Fax, NEW.Address1Email, NEW.Address1Website, NEW.Address1ContactName, NEW.Address1Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 2, NEW.Address2AddressLine1, NEW.Address2AddressLine2, NEW.Address2AddressLine3, NEW.Address2AddressLine4, NEW.Address2City, NEW.Address2State, NEW.Address2Postcode, NEW.Address2Country, NEW.Address2Phone1, NEW.Address2Phone2, NEW.Address2Phone3, NEW.Address2Fax, NEW.Address2Email, NEW.Address2Website, NEW.Address2ContactName, NEW.Address2Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 3, NEW.Address3AddressLine1, NEW.Address3AddressLine2, NEW.Address3AddressLine3, NEW.Address3AddressLine4, NEW.Address3City, NEW.Address3State, NEW.Address3Postcode, NEW.Address3Country, NEW.Address3Phone1, NEW.Address3Phone2, NEW.Address3Phone3, NEW.Address3Fax, NEW.Address3Email, NEW.Address3Website, NEW.Address3ContactName, NEW.Address3Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 4, NEW.Address4AddressLine1, NEW.Address4AddressLine2, NEW.Address4AddressLine3, NEW.Address4AddressLine4, NEW.Address4City, NEW.Address4State, NEW.Address4Postcode, NEW.Address4Country, NEW.Address4Phone1, NEW.Address4Phone2, NEW.Address4Phone3, NEW.Address4Fax, NEW.Address4Email, NEW.Address4Website, NEW.Address4ContactName, NEW.Address4Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 5, NEW.Address5AddressLine1, NEW.Address5AddressLine2, NEW.Address5AddressLine3, NEW.Address5AddressLine4, NEW.Address5City, NEW.Address5State, NEW.Address5Postcode, NEW.Address5Country, NEW.Address5Phone1, NEW.Address5Phone2, NEW.Address5Phone3, NEW.Address5Fax, NEW.Address5Email, NEW.Address5Website, NEW.Address5ContactName, NEW.Address5Salutation FROM ImportState s;
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER Import_Supplier_Cards_Import BEFORE INSERT ON Import_Supplier_Cards
BEGIN
  SELECT myob_error('Import error: the card has no name (CoLastName)') WHERE trim(coalesce(NEW.CoLastName, '')) = '';
  SELECT myob_error('Import error: no supplier card has the record ID ' || NEW.RecordID)
    WHERE coalesce(CAST(NEW.RecordID AS INTEGER), 0) <> 0
      AND NOT EXISTS (SELECT 1 FROM Suppliers WHERE CardRecordID = CAST(NEW.RecordID AS INTEGER));
  SELECT myob_error('Import error: the currency code ' || NEW.CurrencyCode || ' is not in the currency list')
    WHERE coalesce(NEW.CurrencyCode, '') <> '' AND NOT EXISTS (SELECT 1 FROM Currency WHERE CurrencyCode = NEW.CurrencyCode);
  -- record ID empty or 0: a new card (next record ID), with new terms (C.O.D.)
  UPDATE ImportState SET CardRecordID = CASE WHEN coalesce(CAST(NEW.RecordID AS INTEGER), 0) <> 0
    THEN CAST(NEW.RecordID AS INTEGER) ELSE (SELECT max(CardRecordID) + 1 FROM AllCards) END;
  INSERT INTO Terms(TermsID, TermsOfPaymentID, BalanceDueDays, BalanceDueDate)
    SELECT (SELECT coalesce(max(TermsID), 0) + 1 FROM Terms), 'COD', 0, 0 FROM ImportState s
    WHERE NOT EXISTS (SELECT 1 FROM Suppliers WHERE CardRecordID = s.CardRecordID);
  INSERT INTO Suppliers(CardRecordID, TermsID, CreditLimit, CurrentBalance, CurrencyID)
    SELECT s.CardRecordID, (SELECT max(TermsID) FROM Terms), 0, 0, (SELECT min(CurrencyID) FROM Currency) FROM ImportState s
    WHERE NOT EXISTS (SELECT 1 FROM Suppliers WHERE CardRecordID = s.CardRecordID);
  UPDATE Suppliers SET
    LastName = NEW.CoLastName, FirstName = coalesce(NEW.FirstName, ''),
    IsIndividual = CASE WHEN coalesce(NEW.FirstName, '') <> '' THEN 'Y' ELSE 'N' END,
    Name = CASE WHEN coalesce(NEW.FirstName, '') <> '' THEN NEW.CoLastName || ', ' || NEW.FirstName ELSE NEW.CoLastName END,
    CardIdentification = CASE WHEN coalesce(NEW.CardID, '') = '' THEN '*None' ELSE NEW.CardID END,
    IsInactive = CASE WHEN NEW.CardStatus = 'Y' THEN 'Y' ELSE 'N' END,
    CurrencyID = coalesce((SELECT CurrencyID FROM Currency WHERE CurrencyCode = NEW.CurrencyCode), CurrencyID),
    Picture = NEW.Picture, Notes = NEW.Notes, Identifiers = NEW.Identifiers,
    CustomField1 = NEW.CustomField1, CustomField2 = NEW.CustomField2, CustomField3 = NEW.CustomField3,
    CustomList1ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 1 AND (CustomListText = NEW.CustomList1 OR CustomListID = NEW.CustomList1)),
    CustomList2ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 2 AND (CustomListText = NEW.CustomList2 OR CustomListID = NEW.CustomList2)),
    CustomList3ID = (SELECT CustomListID FROM CustomLists WHERE CustomListNumber = 3 AND (CustomListText = NEW.CustomList3 OR CustomListID = NEW.CustomList3))
  WHERE CardRecordID = (SELECT CardRecordID FROM ImportState);
  -- the five addresses (Location 1..5)
  DELETE FROM Address WHERE CardRecordID = (SELECT CardRecordID FROM ImportState);
  INSERT INTO Address(CardRecordID, Location, StreetLine1, StreetLine2, StreetLine3, StreetLine4, City, State, Postcode, Country,
      Phone1, Phone2, Phone3, Fax, Email, WWW, ContactName, Salutation)
    SELECT s.CardRecordID, 1, NEW.Address1AddressLine1, NEW.Address1AddressLine2, NEW.Address1AddressLine3, NEW.Address1AddressLine4, NEW.Address1City, NEW.Address1State, NEW.Address1Postcode, NEW.Address1Country, NEW.Address1Phone1, NEW.Address1Phone2, NEW.Address1Phone3, NEW.Address1Fax, NEW.Address1Email, NEW.Address1Website, NEW.Address1ContactName, NEW.Address1Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 2, NEW.Address2AddressLine1, NEW.Address2AddressLine2, NEW.Address2AddressLine3, NEW.Address2AddressLine4, NEW.Address2City, NEW.Address2State, NEW.Address2Postcode, NEW.Address2Country, NEW.Address2Phone1, NEW.Address2Phone2, NEW.Address2Phone3, NEW.Address2Fax, NEW.Address2Email, NEW.Address2Website, NEW.Address2ContactName, NEW.Address2Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 3, NEW.Address3AddressLine1, NEW.Address3AddressLine2, NEW.Address3AddressLine3, NEW.Address3AddressLine4, NEW.Address3City, NEW.Address3State, NEW.Address3Postcode, NEW.Address3Country, NEW.Address3Phone1, NEW.Address3Phone2, NEW.Address3Phone3, NEW.Address3Fax, NEW.Address3Email, NEW.Address3Website, NEW.Address3ContactName, NEW.Address3Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 4, NEW.Address4AddressLine1, NEW.Address4AddressLine2, NEW.Address4AddressLine3, NEW.Address4AddressLine4, NEW.Address4City, NEW.Address4State, NEW.Address4Postcode, NEW.Address4Country, NEW.Address4Phone1, NEW.Address4Phone2, NEW.Address4Phone3, NEW.Address4Fax, NEW.Address4Email, NEW.Address4Website, NEW.Address4ContactName, NEW.Address4Salutation FROM ImportState s UNION ALL
    SELECT s.CardRecordID, 5, NEW.Address5AddressLine1, NEW.Address5AddressLine2, NEW.Address5AddressLine3, NEW.Address5AddressLine4, NEW.Address5City, NEW.Address5State, NEW.Address5Postcode, NEW.Address5Country, NEW.Address5Phone1, NEW.Address5Phone2, NEW.Address5Phone3, NEW.Address5Fax, NEW.Address5Email, NEW.Address5Website, NEW.Address5ContactName, NEW.Address5Salutation FROM ImportState s;
  SELECT RAISE(IGNORE);
END;

-- ---- MYOB's import: sales ----
-- One INSERT statement into an Import_*_Sales table is one sale and its rows are the sale's lines (each row repeats the
-- header). Each table's trigger hands its row, in common form, to ImportSaleRows, whose trigger does the import: a new
-- sale (next invoice number when none is given, status Q/O/I -> Q/OR/O) for the first row of a statement, then the line,
-- the sale's totals and, for an invoice, the customer's balance. A value that names nothing in the file aborts the
-- statement with a message, as MYOB's import errors do.
CREATE TABLE Import_Item_Sales(RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, ShippingDate, FreightExTaxAmount, FreightIncTaxAmount, FreightNonGSTLCTAmount, FreightLCTAmount, FreightAmount, FreightTaxCode, FreightGSTAmount, SaleStatus, ReferralSource, Category, ItemNumber, Quantity, Discount, Description, IncTaxPrice, ExTaxPrice, Price, IncTaxTotal, ExTaxTotal, Job, Location, TaxCode, GSTAmount, NonGSTLCTAmount, LCTAmount);
CREATE TABLE Import_Professional_Sales(RecordID, InvoiceNumber, SaleDate, CustomersNumber, Inclusive, DeliveryStatus, Comment, Memo, PromisedDate, SaleStatus, SalespersonLastName, SalespersonFirstName, ReferralSource, Category, DetailDate, Description, AccountNumber, ExTaxAmount, Amount, IncTaxAmount, Job, TaxCode, NonGSTLCTAmount, GSTAmount, LCTAmount);
CREATE TABLE Import_Service_Sales(RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, ShippingDate, ReferralSource, FreightExTaxAmount, FreightIncTaxAmount, FreightNonGSTLCTAmount, FreightLCTAmount, FreightAmount, FreightTaxCode, FreightGSTAmount, SaleStatus, Category, Description, AccountNumber, IncTaxAmount, ExTaxAmount, Amount, Job, TaxCode, NonGSTLCTAmount, GSTAmount, LCTAmount);
CREATE TABLE Import_TimeBilling_Sales(RecordID, InvoiceNumber, SaleDate, Inclusive, CustomersNumber, DeliveryStatus, Comment, Memo, PromisedDate, SaleStatus, Category, SalespersonLastName, SalespersonFirstName, ReferralSource, DetailDate, ActivityID, HoursUnits, Note, Rate, ExTaxAmount, IncTaxAmount, Job, TaxCode, NonGSTLCTAmount, GSTAmount, LCTAmount);
CREATE TABLE Import_Miscellaneous_Sales(RecordID, InvoiceNumber, SaleDate, CustomersNumber, Inclusive, Memo, SalespersonLastName, SalespersonFirstName, ReferralSource, SaleStatus, Category, Description, AccountNumber, IncTaxAmount, ExTaxAmount, Job, TaxCode, NonGSTLCTAmount, GSTAmount, LCTAmount);
CREATE TABLE ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate);

CREATE TRIGGER Import_Item_Sales_Import BEFORE INSERT ON Import_Item_Sales
BEGIN
  INSERT INTO ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate)
  VALUES ('I', NEW.RecordID, NEW.AddressLine1, NEW.AddressLine2, NEW.AddressLine3, NEW.AddressLine4, NEW.Inclusive, NEW.InvoiceNumber, NEW.SaleDate,
    NEW.CustomersNumber, NEW.ShipVia, NEW.DeliveryStatus, NEW.Comment, NEW.Memo, NEW.SalespersonLastName, NEW.SalespersonFirstName, NEW.ShippingDate,
    coalesce(CAST(NULLIF(NEW.FreightExTaxAmount, '') AS REAL), CASE WHEN NEW.Inclusive = 'Y' THEN NULL ELSE CAST(NULLIF(NEW.FreightAmount, '') AS REAL) END),
    coalesce(CAST(NULLIF(NEW.FreightIncTaxAmount, '') AS REAL), CASE WHEN NEW.Inclusive = 'Y' THEN CAST(NULLIF(NEW.FreightAmount, '') AS REAL) END),
    coalesce(CAST(NULLIF(NEW.FreightGSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.FreightLCTAmount, '') AS REAL), 0),
    NEW.FreightTaxCode, NEW.SaleStatus, NEW.ReferralSource, NEW.Category,
    NEW.Description, CAST(NULLIF(NEW.ExTaxTotal, '') AS REAL),
    CAST(NULLIF(NEW.IncTaxTotal, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.GSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.LCTAmount, '') AS REAL), 0),
    NEW.Job, NEW.TaxCode, NEW.ItemNumber, CAST(NULLIF(NEW.Quantity, '') AS REAL), CAST(NULLIF(NEW.Discount, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.ExTaxPrice, '') AS REAL), CAST(NULLIF(NEW.Price, '') AS REAL)), CAST(NULLIF(NEW.IncTaxPrice, '') AS REAL), NEW.Location, NULL, NULL, NULL, NULL);
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER Import_Professional_Sales_Import BEFORE INSERT ON Import_Professional_Sales
BEGIN
  INSERT INTO ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate)
  VALUES ('P', NEW.RecordID, NULL, NULL, NULL, NULL, NEW.Inclusive, NEW.InvoiceNumber, NEW.SaleDate,
    NEW.CustomersNumber, NULL, NEW.DeliveryStatus, NEW.Comment, NEW.Memo, NEW.SalespersonLastName, NEW.SalespersonFirstName, NEW.PromisedDate,
    NULL, NULL, 0,
    NULL, NEW.SaleStatus, NEW.ReferralSource, NEW.Category,
    NEW.Description, coalesce(CAST(NULLIF(NEW.ExTaxAmount, '') AS REAL), CAST(NULLIF(NEW.Amount, '') AS REAL)),
    CAST(NULLIF(NEW.IncTaxAmount, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.GSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.LCTAmount, '') AS REAL), 0),
    NEW.Job, NEW.TaxCode, NULL, NULL, NULL,
    NULL, NULL, NULL, NEW.AccountNumber, NULL, NULL, NEW.DetailDate);
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER Import_Service_Sales_Import BEFORE INSERT ON Import_Service_Sales
BEGIN
  INSERT INTO ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate)
  VALUES ('S', NEW.RecordID, NEW.AddressLine1, NEW.AddressLine2, NEW.AddressLine3, NEW.AddressLine4, NEW.Inclusive, NEW.InvoiceNumber, NEW.SaleDate,
    NEW.CustomersNumber, NEW.ShipVia, NEW.DeliveryStatus, NEW.Comment, NEW.Memo, NEW.SalespersonLastName, NEW.SalespersonFirstName, NEW.ShippingDate,
    coalesce(CAST(NULLIF(NEW.FreightExTaxAmount, '') AS REAL), CASE WHEN NEW.Inclusive = 'Y' THEN NULL ELSE CAST(NULLIF(NEW.FreightAmount, '') AS REAL) END),
    coalesce(CAST(NULLIF(NEW.FreightIncTaxAmount, '') AS REAL), CASE WHEN NEW.Inclusive = 'Y' THEN CAST(NULLIF(NEW.FreightAmount, '') AS REAL) END),
    coalesce(CAST(NULLIF(NEW.FreightGSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.FreightLCTAmount, '') AS REAL), 0),
    NEW.FreightTaxCode, NEW.SaleStatus, NEW.ReferralSource, NEW.Category,
    NEW.Description, coalesce(CAST(NULLIF(NEW.ExTaxAmount, '') AS REAL), CAST(NULLIF(NEW.Amount, '') AS REAL)),
    CAST(NULLIF(NEW.IncTaxAmount, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.GSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.LCTAmount, '') AS REAL), 0),
    NEW.Job, NEW.TaxCode, NULL, NULL, NULL,
    NULL, NULL, NULL, NEW.AccountNumber, NULL, NULL, NULL);
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER Import_TimeBilling_Sales_Import BEFORE INSERT ON Import_TimeBilling_Sales
BEGIN
  INSERT INTO ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate)
  VALUES ('T', NEW.RecordID, NULL, NULL, NULL, NULL, NEW.Inclusive, NEW.InvoiceNumber, NEW.SaleDate,
    NEW.CustomersNumber, NULL, NEW.DeliveryStatus, NEW.Comment, NEW.Memo, NEW.SalespersonLastName, NEW.SalespersonFirstName, NEW.PromisedDate,
    NULL, NULL, 0,
    NULL, NEW.SaleStatus, NEW.ReferralSource, NEW.Category,
    NEW.Note, CAST(NULLIF(NEW.ExTaxAmount, '') AS REAL),
    CAST(NULLIF(NEW.IncTaxAmount, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.GSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.LCTAmount, '') AS REAL), 0),
    NEW.Job, NEW.TaxCode, NULL, CAST(NULLIF(NEW.HoursUnits, '') AS REAL), NULL,
    NULL, NULL, NULL, NULL, NEW.ActivityID, CAST(NULLIF(NEW.Rate, '') AS REAL), NEW.DetailDate);
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER Import_Miscellaneous_Sales_Import BEFORE INSERT ON Import_Miscellaneous_Sales
BEGIN
  INSERT INTO ImportSaleRows(InvoiceTypeID, RecordID, AddressLine1, AddressLine2, AddressLine3, AddressLine4, Inclusive, InvoiceNumber, SaleDate, CustomersNumber, ShipVia, DeliveryStatus, Comment, Memo, SalespersonLastName, SalespersonFirstName, PromisedDate, FreightExTax, FreightIncTax, FreightTax, FreightTaxCode, SaleStatus, ReferralSource, Category, Description, ExTaxTotal, IncTaxTotal, Tax, Job, TaxCode, ItemNumber, Quantity, Discount, ExTaxPrice, IncTaxPrice, Location, AccountNumber, ActivityNumber, Rate, LineDate)
  VALUES ('M', NEW.RecordID, NULL, NULL, NULL, NULL, NEW.Inclusive, NEW.InvoiceNumber, NEW.SaleDate,
    NEW.CustomersNumber, NULL, NULL, NULL, NEW.Memo, NEW.SalespersonLastName, NEW.SalespersonFirstName, NULL,
    NULL, NULL, 0,
    NULL, NEW.SaleStatus, NEW.ReferralSource, NEW.Category,
    NEW.Description, CAST(NULLIF(NEW.ExTaxAmount, '') AS REAL),
    CAST(NULLIF(NEW.IncTaxAmount, '') AS REAL),
    coalesce(CAST(NULLIF(NEW.GSTAmount, '') AS REAL), 0) + coalesce(CAST(NULLIF(NEW.LCTAmount, '') AS REAL), 0),
    NEW.Job, NEW.TaxCode, NULL, NULL, NULL,
    NULL, NULL, NULL, NEW.AccountNumber, NULL, NULL, NULL);
  SELECT RAISE(IGNORE);
END;

CREATE TRIGGER ImportSaleRows_Import BEFORE INSERT ON ImportSaleRows
BEGIN
  SELECT myob_error('Import error: no customer card has the record ID ' || coalesce(NEW.RecordID, '')) WHERE NOT EXISTS (SELECT 1 FROM Customers WHERE CardRecordID = CAST(NEW.RecordID AS INTEGER));
  SELECT myob_error('Import error: the sale status ' || coalesce(NEW.SaleStatus, '') || ' is not Q, O or I') WHERE coalesce(NEW.SaleStatus, '') NOT IN ('Q', 'O', 'I');
  SELECT myob_error('Import error: the item number ' || coalesce(NEW.ItemNumber, '') || ' is not in the item list') WHERE NEW.InvoiceTypeID = 'I' AND NOT EXISTS (SELECT 1 FROM Items WHERE ItemNumber = NEW.ItemNumber);
  SELECT myob_error('Import error: the account number ' || coalesce(NEW.AccountNumber, '') || ' is not in the accounts list') WHERE NEW.InvoiceTypeID IN ('M', 'P', 'S') AND (SELECT AccountID FROM Accounts WHERE replace(AccountNumber, '-', '') = CAST(NEW.AccountNumber AS TEXT)) IS NULL;
  SELECT myob_error('Import error: the activity ' || coalesce(NEW.ActivityNumber, '') || ' is not in the activity list') WHERE NEW.InvoiceTypeID = 'T' AND NOT EXISTS (SELECT 1 FROM Activities WHERE ActivityNumber = NEW.ActivityNumber);
  SELECT myob_error('Import error: the salesperson ' || NEW.SalespersonLastName || ' is not an employee card') WHERE coalesce(NEW.SalespersonLastName, '') <> '' AND (SELECT CardRecordID FROM Employees WHERE LastName = NEW.SalespersonLastName AND coalesce(FirstName, '') = coalesce(NEW.SalespersonFirstName, '')) IS NULL;
  SELECT myob_error('Import error: the tax code ' || NEW.TaxCode || ' is not in the file') WHERE coalesce(NEW.TaxCode, '') <> '' AND NOT EXISTS (SELECT 1 FROM TaxCodes WHERE TaxCode = NEW.TaxCode);
  SELECT myob_error('Import error: the freight tax code ' || NEW.FreightTaxCode || ' is not in the file') WHERE coalesce(NEW.FreightTaxCode, '') <> '' AND NOT EXISTS (SELECT 1 FROM TaxCodes WHERE TaxCode = NEW.FreightTaxCode);
  SELECT myob_error('Import error: the job ' || NEW.Job || ' is not in the file') WHERE coalesce(NEW.Job, '') <> '' AND NOT EXISTS (SELECT 1 FROM Jobs WHERE JobNumber = NEW.Job);
  SELECT myob_error('Import error: the location ' || NEW.Location || ' is not in the file') WHERE coalesce(NEW.Location, '') <> '' AND NOT EXISTS (SELECT 1 FROM Locations WHERE LocationIdentification = NEW.Location);
  SELECT myob_error('Import error: the shipping method ' || NEW.ShipVia || ' is not in the file') WHERE coalesce(NEW.ShipVia, '') <> '' AND NOT EXISTS (SELECT 1 FROM ShippingMethods WHERE ShippingMethod = NEW.ShipVia);
  SELECT myob_error('Import error: the referral source ' || NEW.ReferralSource || ' is not in the file') WHERE coalesce(NEW.ReferralSource, '') <> '' AND NOT EXISTS (SELECT 1 FROM ReferralSources WHERE Description = NEW.ReferralSource);
  SELECT myob_error('Import error: the category ' || NEW.Category || ' is not in the file') WHERE coalesce(NEW.Category, '') <> '' AND NOT EXISTS (SELECT 1 FROM CostCentres WHERE CostCentreIdentification = NEW.Category);
  -- the first row of a statement makes the sale
  INSERT INTO Sales(SaleID, CardRecordID, InvoiceNumber, CustomerPONumber, Date, InvoiceDate, ShipToAddressLine1, ShipToAddressLine2,
      ShipToAddressLine3, ShipToAddressLine4, ShippingMethodID, TaxExclusiveFreight, TaxInclusiveFreight, FreightTaxCodeID, TotalLines,
      TotalTax, TotalPaid, TotalCredits, TotalDiscounts, OutstandingBalance, InvoiceTypeID, InvoiceStatusID, SalesPersonID, Memo, Comment,
      PromisedDate, ReferralSourceID, IsTaxInclusive, IsPrinted, InvoiceDeliveryID, CostCentreID, CurrencyID)
    SELECT (SELECT coalesce(max(SaleID), 0) + 1 FROM Sales), c.CardRecordID,
      CASE WHEN coalesce(NEW.InvoiceNumber, '') <> '' THEN NEW.InvoiceNumber
        ELSE (SELECT printf('%08d', coalesce(max(CAST(InvoiceNumber AS INTEGER)), 0) + 1) FROM Sales) END,
      NEW.CustomersNumber, coalesce(myob_date(NEW.SaleDate), date('now', 'localtime')), coalesce(myob_date(NEW.SaleDate), date('now', 'localtime')),
      NEW.AddressLine1, NEW.AddressLine2, NEW.AddressLine3, NEW.AddressLine4,
      (SELECT ShippingMethodID FROM ShippingMethods WHERE ShippingMethod = NEW.ShipVia),
      coalesce(NEW.FreightExTax, NEW.FreightIncTax - NEW.FreightTax, 0), coalesce(NEW.FreightIncTax, coalesce(NEW.FreightExTax, 0) + NEW.FreightTax),
      (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.FreightTaxCode),
      0, NEW.FreightTax, 0, 0, 0, 0,
      NEW.InvoiceTypeID, CASE NEW.SaleStatus WHEN 'Q' THEN 'Q' WHEN 'O' THEN 'OR' ELSE 'O' END,
      (SELECT CardRecordID FROM Employees WHERE LastName = NEW.SalespersonLastName AND coalesce(FirstName, '') = coalesce(NEW.SalespersonFirstName, '')), NEW.Memo, NEW.Comment, myob_date(NEW.PromisedDate),
      (SELECT ReferralSourceID FROM ReferralSources WHERE Description = NEW.ReferralSource),
      CASE WHEN NEW.Inclusive = 'Y' THEN 'Y' ELSE 'N' END, 'N', CASE WHEN coalesce(NEW.DeliveryStatus, '') = '' THEN 'P' ELSE NEW.DeliveryStatus END,
      (SELECT CostCentreID FROM CostCentres WHERE CostCentreIdentification = NEW.Category), c.CurrencyID
    FROM Customers c, ImportState s WHERE c.CardRecordID = CAST(NEW.RecordID AS INTEGER) AND s.Batch <> s.SaleBatch;
  UPDATE ImportState SET SaleBatch = Batch, SaleID = (SELECT max(SaleID) FROM Sales) WHERE Batch <> SaleBatch;
  -- the line
  INSERT INTO SaleLines(SaleLineID, SaleID, LineNumber, Description, TaxInclusiveAmount, JobID)
    SELECT (SELECT coalesce(max(SaleLineID), 0) + 1 FROM SaleLines), s.SaleID, (SELECT count(*) + 1 FROM SaleLines WHERE SaleID = s.SaleID),
      CASE WHEN NEW.InvoiceTypeID = 'I' AND coalesce(NEW.Description, '') = '' THEN (SELECT ItemName FROM Items WHERE ItemNumber = NEW.ItemNumber)
        ELSE NEW.Description END,
      coalesce(NEW.IncTaxTotal, coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0) + NEW.Tax), (SELECT JobID FROM Jobs WHERE JobNumber = NEW.Job)
    FROM ImportState s;
  INSERT INTO ItemSaleLines(ItemSaleLineID, SaleLineID, SaleID, LineNumber, Description, TaxExclusiveTotal, TaxInclusiveTotal, TaxCodeID,
      JobID, LocationID, Quantity, ItemID, Discount, TaxExclusiveUnitPrice, TaxInclusiveUnitPrice)
    SELECT (SELECT coalesce(max(ItemSaleLineID), 0) + 1 FROM ItemSaleLines), l.SaleLineID, l.SaleID, l.LineNumber, l.Description,
      coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), l.TaxInclusiveAmount, (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.TaxCode), l.JobID,
      (SELECT LocationID FROM Locations WHERE LocationIdentification = NEW.Location), coalesce(NEW.Quantity, 0),
      (SELECT ItemID FROM Items WHERE ItemNumber = NEW.ItemNumber), coalesce(NEW.Discount, 0),
      coalesce(NEW.ExTaxPrice, coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0) / nullif(NEW.Quantity, 0)), coalesce(NEW.IncTaxPrice, l.TaxInclusiveAmount / nullif(NEW.Quantity, 0))
    FROM SaleLines l WHERE l.SaleLineID = (SELECT max(SaleLineID) FROM SaleLines) AND NEW.InvoiceTypeID = 'I';
  INSERT INTO MiscSaleLines(MiscSaleLineID, SaleLineID, SaleID, LineNumber, Description, TaxExclusiveAmount, TaxInclusiveAmount, TaxCodeID, JobID, AccountID)
    SELECT (SELECT coalesce(max(MiscSaleLineID), 0) + 1 FROM MiscSaleLines), l.SaleLineID, l.SaleID, l.LineNumber, l.Description,
      coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), l.TaxInclusiveAmount, (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.TaxCode), l.JobID, (SELECT AccountID FROM Accounts WHERE replace(AccountNumber, '-', '') = CAST(NEW.AccountNumber AS TEXT))
    FROM SaleLines l WHERE l.SaleLineID = (SELECT max(SaleLineID) FROM SaleLines) AND NEW.InvoiceTypeID = 'M';
  INSERT INTO ServiceSaleLines(ServiceSaleLineID, SaleLineID, SaleID, LineNumber, Description, TaxExclusiveAmount, TaxInclusiveAmount, TaxCodeID, JobID, AccountID)
    SELECT (SELECT coalesce(max(ServiceSaleLineID), 0) + 1 FROM ServiceSaleLines), l.SaleLineID, l.SaleID, l.LineNumber, l.Description,
      coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), l.TaxInclusiveAmount, (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.TaxCode), l.JobID, (SELECT AccountID FROM Accounts WHERE replace(AccountNumber, '-', '') = CAST(NEW.AccountNumber AS TEXT))
    FROM SaleLines l WHERE l.SaleLineID = (SELECT max(SaleLineID) FROM SaleLines) AND NEW.InvoiceTypeID = 'S';
  INSERT INTO ProfessionalSaleLines(ProfessionalSaleLineID, SaleLineID, SaleID, LineNumber, Description, TaxExclusiveAmount, TaxInclusiveAmount,
      TaxCodeID, JobID, AccountID, LineDate)
    SELECT (SELECT coalesce(max(ProfessionalSaleLineID), 0) + 1 FROM ProfessionalSaleLines), l.SaleLineID, l.SaleID, l.LineNumber, l.Description,
      coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), l.TaxInclusiveAmount, (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.TaxCode), l.JobID, (SELECT AccountID FROM Accounts WHERE replace(AccountNumber, '-', '') = CAST(NEW.AccountNumber AS TEXT)), myob_date(NEW.LineDate)
    FROM SaleLines l WHERE l.SaleLineID = (SELECT max(SaleLineID) FROM SaleLines) AND NEW.InvoiceTypeID = 'P';
  INSERT INTO TimeBillingSaleLines(TimeBillingSaleLineID, SaleLineID, SaleID, LineNumber, Notes, TaxExclusiveAmount, TaxInclusiveAmount,
      TaxCodeID, JobID, HoursUnits, TaxExclusiveRate, TaxInclusiveRate, ActivityID, EstimatedCost, LineDate, LocationID)
    SELECT (SELECT coalesce(max(TimeBillingSaleLineID), 0) + 1 FROM TimeBillingSaleLines), l.SaleLineID, l.SaleID, l.LineNumber, l.Description,
      coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), l.TaxInclusiveAmount, (SELECT TaxCodeID FROM TaxCodes WHERE TaxCode = NEW.TaxCode), l.JobID, coalesce(NEW.Quantity, 0),
      coalesce(NEW.Rate, coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0) / nullif(NEW.Quantity, 0)), l.TaxInclusiveAmount / nullif(NEW.Quantity, 0),
      (SELECT ActivityID FROM Activities WHERE ActivityNumber = NEW.ActivityNumber), 0, myob_date(NEW.LineDate), NULL
    FROM SaleLines l WHERE l.SaleLineID = (SELECT max(SaleLineID) FROM SaleLines) AND NEW.InvoiceTypeID = 'T';
  -- the totals, and the balance of the customer for an invoice
  UPDATE Customers SET CurrentBalance = CurrentBalance - (SELECT OutstandingBalance FROM Sales WHERE SaleID = (SELECT SaleID FROM ImportState))
    WHERE CardRecordID = CAST(NEW.RecordID AS INTEGER) AND NEW.SaleStatus = 'I';
  UPDATE Sales SET TotalLines = TotalLines + coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0), TotalTax = TotalTax + NEW.Tax,
      OutstandingBalance = TotalLines + coalesce(NEW.ExTaxTotal, NEW.IncTaxTotal - NEW.Tax, 0) + TotalTax + NEW.Tax + TaxExclusiveFreight - TotalPaid
    WHERE SaleID = (SELECT SaleID FROM ImportState);
  UPDATE Customers SET CurrentBalance = CurrentBalance + (SELECT OutstandingBalance FROM Sales WHERE SaleID = (SELECT SaleID FROM ImportState))
    WHERE CardRecordID = CAST(NEW.RecordID AS INTEGER) AND NEW.SaleStatus = 'I';
  SELECT RAISE(IGNORE);
END;
