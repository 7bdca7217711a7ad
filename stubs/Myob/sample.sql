-- Stand-in for MYOB's ODBC driver and company file (AFM stubs/Myob): sample company data, not from MYOB.
-- Loaded by setup.sh after schema.sql into bin/Sample.myo. Record IDs: customers 1-3, suppliers 5-6, employees 7-8.
-- The ACT! stand-in's sample links Jane Citizen to customer card 1 and Peter Jones to supplier card 5.
INSERT INTO DataFileInformation VALUES ('Clearwater Office Supplies Pty Ltd', 'accounts@clearwater.example', '612345678901', 'Y');
INSERT INTO Currency VALUES (1, 'AUD', 'Australian Dollar', 1, '$', ',', 3, 2, '.', 'Before Number', '-$1,234.56', 'Y'),
  (2, 'NZD', 'New Zealand Dollar', 1.08, '$', ',', 3, 2, '.', 'Before Number', '-$1,234.56', 'Y');
INSERT INTO TermsOfPayment VALUES ('COD', 'C.O.D.'), ('PPD', 'Prepaid'), ('GNOD', 'In a given # of days'),
  ('DOM', 'On a day of the month'), ('NDAE', '# of days after EOM'), ('DMAE', 'Day of month after EOM');
INSERT INTO Terms VALUES (1, 'GNOD', 30, 0), (2, 'NDAE', 14, 0), (3, 'COD', 0, 0), (4, 'GNOD', 30, 0), (5, 'DOM', 0, 15);
INSERT INTO Customers VALUES
  (1, 'CUS001', 'Citizen, Jane', 'Citizen', 'Jane', 'Y', 'N', 1, 1, 5000, 1254, 'N', '', 'Prefers email invoices', '', 1, 3, NULL, 'Level 2', '', ''),
  (2, 'CUS002', 'Acme Trading Pty Ltd', 'Acme Trading Pty Ltd', '', 'N', 'N', 1, 2, 20000, 110, 'N', '', '', '', 2, 4, 5, '', '', ''),
  (3, '*None', 'Bright Ideas Pty Ltd', 'Bright Ideas Pty Ltd', '', 'N', 'N', 1, 3, 0, 1045, 'Y', '', 'Credit on hold', '', NULL, NULL, NULL, '', '', '');
INSERT INTO Suppliers VALUES
  (5, 'SUP001', 'Jones, Peter', 'Jones', 'Peter', 'Y', 'N', 1, 4, 10000, 880, '', '', '', NULL, NULL, NULL, '', '', ''),
  (6, 'SUP002', 'Office Supplies Co', 'Office Supplies Co', '', 'N', 'N', 1, 5, 50000, 0, '', '', '', NULL, NULL, NULL, '', '', '');
INSERT INTO Employees VALUES (7, 7, 'Seller, Sam', 'Seller', 'Sam', 'N'), (8, 8, 'Fixer, Fiona', 'Fixer', 'Fiona', 'Y');
INSERT INTO Address VALUES
  (1, 1, '12 Harbour Street', '', '', '', 'Sydney', 'NSW', '2000', 'Australia', '02 9000 1111', '0400 111 222', '', '', 'jane@citizen.example', '', 'Jane Citizen', 'Jane'),
  (1, 2, 'PO Box 12', '', '', '', 'Sydney', 'NSW', '2001', 'Australia', '', '', '', '', '', '', '', ''),
  (1, 3, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (1, 4, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (1, 5, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (2, 1, 'Unit 4', '88 Industrial Road', '', '', 'Melbourne', 'VIC', '3000', 'Australia', '03 9555 0000', '', '', '03 9555 0001', 'orders@acme.example', 'www.acme.example', 'Jane Citizen', 'Jane'),
  (2, 2, '88 Industrial Road', '', '', '', 'Melbourne', 'VIC', '3000', 'Australia', '', '', '', '', '', '', '', ''),
  (2, 3, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (2, 4, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (2, 5, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (3, 1, '5 Spark Lane', '', '', '', 'Brisbane', 'QLD', '4000', 'Australia', '07 3000 4444', '', '', '', 'hello@brightideas.example', '', 'Tom Baker', 'Tom'),
  (3, 2, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (3, 3, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (3, 4, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (3, 5, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (5, 1, '7 Timber Way', '', '', '', 'Perth', 'WA', '6000', 'Australia', '08 9200 3333', '', '', '', 'peter@jones.example', '', 'Peter Jones', 'Peter'),
  (5, 2, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (5, 3, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (5, 4, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (5, 5, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (6, 1, '200 Supply Drive', '', '', '', 'Adelaide', 'SA', '5000', 'Australia', '08 8100 2222', '', '', '', 'sales@officesupplies.example', 'www.officesupplies.example', 'Accounts', ''),
  (6, 2, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (6, 3, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''),
  (6, 4, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', ''), (6, 5, '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', '');
INSERT INTO CustomLists VALUES (1, 'Retail', 1), (2, 'Wholesale', 1), (3, 'Gold', 2), (4, 'Silver', 2), (5, 'North', 3), (6, 'South', 3);
INSERT INTO TaxCodes VALUES (1, 'GST', 'GS', 'Goods & Services Tax', 10, 0), (2, 'FRE', 'GS', 'GST Free', 0, 0),
  (3, 'N-T', 'GS', 'Not Reportable', 0, 0), (4, 'LCT', 'LC', 'Luxury Car Tax', 33, 76950);
INSERT INTO Locations VALUES (1, 'N', 'PRI', 'Primary Location'), (2, 'N', 'WH2', 'Warehouse 2'), (3, 'Y', 'OLD', 'Old Store');
INSERT INTO Items VALUES
  (1, 'Office desk', 'D-100', 'Office desk, 1600 x 800', 'N', 'N', 0, 5, 12, 450, 'N', 1, 'Y', 'Y'),
  (2, 'Office chair', 'C-200', 'Ergonomic office chair', 'N', 'N', 0, 0, 30, 120, 'N', 1, 'Y', 'Y'),
  (3, 'Printer paper', 'P-300', 'A4 printer paper, box of 5 reams', 'Y', 'N', 10, 0, 80, 8.5, 'N', 1, 'Y', 'Y'),
  (4, 'Installation', 'INST', 'Installation, per hour', 'N', 'N', 0, 0, 0, 90, 'N', 1, 'N', 'Y'),
  (5, 'Fax machine', 'F-900', 'Discontinued fax machine', 'N', 'Y', 0, 0, 1, 200, 'N', 1, 'Y', 'Y');
INSERT INTO ItemLocations VALUES (1, 1, 1, 8, 0, 5), (2, 1, 2, 4, 0, 0), (3, 2, 1, 30, 0, 0), (4, 3, 1, 60, 10, 0), (5, 3, 2, 20, 0, 0),
  (6, 5, 1, 1, 0, 0);
INSERT INTO Jobs VALUES (1, 'J100', 'Projects', 'Y'), (2, 'J101', 'Office fit-out', 'N'), (3, 'J102', 'Warehouse upgrade', 'N');
INSERT INTO Accounts VALUES (1, '4-1000', 'Sales', 1, 'N'), (2, '4-2000', 'Services income', 1, 'N'), (3, '4-3000', 'Freight collected', 1, 'N'),
  (4, '1-1200', 'Trade debtors', 3, 'N'), (5, '4-9000', 'Old sales', 1, 'Y');
INSERT INTO Activities VALUES (1, 'CONSULT', 'Consulting', 1, 'N'), (2, 'TRAVEL', 'Travel time', 1, 'N'), (3, 'OLDACT', 'Old activity', 1, 'Y');
INSERT INTO CostCentres VALUES (1, 'SYD', 'Sydney', 'N'), (2, 'MEL', 'Melbourne', 'N'), (3, 'OLD', 'Closed branch', 'Y');
INSERT INTO ShippingMethods VALUES (1, 'Courier'), (2, 'Pick up'), (3, 'Air freight');
INSERT INTO ReferralSources VALUES (1, 'Web site'), (2, 'Referral'), (3, 'Trade show');
INSERT INTO PaymentMethods VALUES (1, 'Cash', 'Cash'), (2, 'Cheque', 'Cheque'), (3, 'Visa', 'Credit Card');
INSERT INTO ImportErrors VALUES (1, 'The card record ID is not valid'), (2, 'The item number is not valid'), (3, 'The account number is not valid');
INSERT INTO ImportWarnings VALUES (1, 'The invoice number already exists'), (2, 'The tax code was replaced by the card''s tax code');
INSERT INTO InternalODBCErrors VALUES (20001, 'The company file is locked by another user');

-- Sales: 1 item invoice (open), 2 service invoice (closed), 3 item quote, 4 item order, 5 professional invoice, 6 time billing invoice,
-- 7 miscellaneous invoice.
INSERT INTO Sales(SaleID, CardRecordID, InvoiceNumber, CustomerPONumber, Date, InvoiceDate, ShipToAddressLine1, ShipToAddressLine2,
    ShipToAddressLine3, ShipToAddressLine4, ShippingMethodID, TaxExclusiveFreight, TaxInclusiveFreight, FreightTaxCodeID, TotalLines,
    TotalTax, TotalPaid, TotalCredits, TotalDiscounts, OutstandingBalance, InvoiceTypeID, InvoiceStatusID, SalesPersonID, Memo, Comment,
    PromisedDate, ReferralSourceID, IsTaxInclusive, IsPrinted, InvoiceDeliveryID, CostCentreID, CurrencyID) VALUES
  (1, 1, '00000001', 'PO-771', '2026-10-05', '2026-10-05', 'Jane Citizen', '12 Harbour Street', 'Sydney NSW 2000', '', 1, 0, 0, 1,
    1140, 114, 0, 0, 0, 1254, 'I', 'O', 7, 'Sale; Citizen, Jane', 'Thank you', '2026-10-12', 1, 'N', 'Y', 'P', 1, 1),
  (2, 1, '00000002', '', '2026-11-12', '2026-11-12', 'Jane Citizen', '12 Harbour Street', 'Sydney NSW 2000', '', 2, 0, 0, 1,
    300, 30, 330, 0, 0, 0, 'S', 'C', 7, 'Sale; Citizen, Jane', '', NULL, 2, 'N', 'Y', 'E', 1, 1),
  (3, 2, '00000003', 'RFQ-12', '2026-11-20', '2026-11-20', 'Acme Trading Pty Ltd', '88 Industrial Road', 'Melbourne VIC 3000', '', 1, 0, 0, 1,
    1800, 180, 0, 0, 0, 1980, 'I', 'Q', 7, 'Quote; Acme Trading Pty Ltd', '', '2026-12-20', 3, 'N', 'N', 'P', 2, 1),
  (4, 2, '00000004', 'PO-9001', '2026-12-01', '2026-12-01', 'Acme Trading Pty Ltd', '88 Industrial Road', 'Melbourne VIC 3000', '', 1, 20, 22, 1,
    85, 10.5, 0, 0, 0, 115.5, 'I', 'OR', 8, 'Order; Acme Trading Pty Ltd', '', '2026-12-15', NULL, 'N', 'N', 'P', 2, 1),
  (5, 3, '00000005', '', '2026-12-01', '2026-12-01', '', '', '', '', NULL, 0, 0, NULL,
    500, 50, 0, 0, 0, 550, 'P', 'O', 7, 'Sale; Bright Ideas Pty Ltd', '', '2026-12-31', 2, 'N', 'Y', 'P', NULL, 1),
  (6, 3, '00000006', '', '2026-12-03', '2026-12-03', '', '', '', '', NULL, 0, 0, NULL,
    450, 45, 0, 0, 0, 495, 'T', 'O', 7, 'Sale; Bright Ideas Pty Ltd', '', '2026-12-31', NULL, 'N', 'N', 'P', NULL, 1),
  (7, 2, '00000007', '', '2026-12-04', '2026-12-04', '', '', '', '', NULL, 0, 0, NULL,
    100, 10, 0, 0, 0, 110, 'M', 'O', NULL, 'Sale; Acme Trading Pty Ltd', '', NULL, NULL, 'N', 'N', 'P', NULL, 1);
INSERT INTO SaleLines VALUES (1, 1, 1, 'Office desk', 990, 2), (2, 1, 2, 'Office chair', 264, 2), (3, 2, 1, 'Installation of desks', 330, 2),
  (4, 3, 1, 'Office desk', 1980, 3), (5, 4, 1, 'Printer paper', 93.5, NULL), (6, 5, 1, 'Office layout design', 550, 2),
  (7, 6, 1, 'Consulting, 3 hours', 495, NULL), (8, 7, 1, 'Delivery charge', 110, NULL);
INSERT INTO ItemSaleLines VALUES (1, 1, 1, 1, 'Office desk', 900, 990, 1, 2, 1, 2, 1, 0, 450, 495),
  (2, 2, 1, 2, 'Office chair', 240, 264, 1, 2, 1, 2, 2, 0, 120, 132),
  (3, 4, 3, 1, 'Office desk', 1800, 1980, 1, 3, 1, 4, 1, 0, 450, 495),
  (4, 5, 4, 1, 'Printer paper', 85, 93.5, 1, NULL, 2, 10, 3, 0, 8.5, 9.35);
INSERT INTO ServiceSaleLines VALUES (1, 3, 2, 1, 'Installation of desks', 300, 330, 1, 2, 2);
INSERT INTO ProfessionalSaleLines VALUES (1, 6, 5, 1, 'Office layout design', 500, 550, 1, 2, 2, '2026-11-28');
INSERT INTO TimeBillingSaleLines VALUES (1, 7, 6, 1, 'Consulting, 3 hours', 450, 495, 1, NULL, 3, 150, 165, 1, 0, '2026-12-02', 1);
INSERT INTO MiscSaleLines VALUES (1, 8, 7, 1, 'Delivery charge', 100, 110, 1, NULL, 3);

-- Purchases: 1 open bill, 2 closed bill, 3 order.
INSERT INTO Purchases VALUES (1, 5, '2026-09-15', '00000001', 'JON-4411', 0, 880, 800, 80, 'O', 1),
  (2, 6, '2026-10-20', '00000002', 'OSC-1001', 550, 0, 500, 50, 'C', 1),
  (3, 6, '2026-12-02', '00000003', '', 0, 1650, 1500, 150, 'OR', 1);
INSERT INTO PurchaseLines VALUES (1, 1, 'Office chair', 880, 2), (2, 2, 'Printer paper', 550, NULL), (3, 3, 'Office desk', 1650, 3);
INSERT INTO ItemPurchaseLines VALUES (1, 10, 2), (2, 100, 3), (3, 5, 1);
