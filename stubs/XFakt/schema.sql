-- Stand-in for the Selectline COM server XFakt: tables of one client with T-SQL type names,
-- and a small sample client. Dates are text yyyy-MM-ddTHH:mm:ss.

-- Mandant, Optionen, Einstellungen
create table MANDANT (Mandant varchar(10) primary key, Bezeichnung varchar(80), Waehrung varchar(3), Aktiv bit default 1);
create table OPTIONEN (Name varchar(80) primary key, Wert varchar(255));
create table INIFILES (IniFileName varchar(40), Block varchar(40), Eintrag varchar(40), Wert varchar(255));
create table BELARTEN (Belegtyp varchar(2) primary key, Nummer smallint, Bezeichnung varchar(40), VorlagenBezeichnung varchar(40), AdressBlobKey varchar(2),
  Umsatz smallint, Lagerflag smallint, BelegAuswer varchar(1), EA smallint, Versteckt bit default 0, Maske smallint);

-- Artikel
create table ART (ART_ID int, Artikelnummer varchar(30) primary key, Bezeichnung varchar(80), Zusatz varchar(80), Matchcode varchar(40), EANNummer varchar(20),
  Artikelgruppe varchar(20), Hersteller varchar(40), Shopgruppe varchar(255), Variantenartikel varchar(30), Preisverweis varchar(30), Mengenstaffel varchar(20),
  Mengeneinheit varchar(10), Preiseinheit float default 1, Gewicht float default 0, SSVerkauf smallint, ShopAktiv bit default 0, Rabattfaehig bit default 1,
  Stueckliste bit default 0, Inaktiv bit default 0, AngelegtAm datetime, GeaendertAm datetime);
create table ART_EXTRA (Artikelnummer varchar(30) primary key, Material varchar(40), Pflegehinweis text);
create table ARTBEZ (Artikelnummer varchar(30), Sprache varchar(5), Bezeichnung varchar(80), Zusatz varchar(80), Langtext text, Bestelltext text, HTMLLangtext text, HTMLBestelltext text);
create table TEXT (BLOBKEY varchar(40) primary key, TEXT text, HTMLText text);
create table USDETAIL (Steuercode smallint, GueltigAb datetime, Steuer float, Bezeichnung varchar(40));
create table ARKALK (Artikelnummer varchar(30) primary key, Kalkschema varchar(10), AutoKalk varchar(1), ESPreis money, LetzterEK money, MittlererEK money, KleinsterEK money,
  GroessterEK money, AufschlagES float, AufschlagESAbs money, AufschlagKP float, AufschlagKPAbs money, AutoLPreis varchar(1), Listenpreis money, AutoPreisTyp smallint,
  RundungTyp smallint, GeaendertAm datetime);
create table KALKULAT (Nummer varchar(10) primary key, Bezeichnung varchar(40), AufESRel float, AufESAbs money, AufKPRel float, AufKPAbs money, RundungsTyp smallint,
  AutoLP varchar(1), PreisTyp smallint, KWert1 float, KWert2 float, KWert3 float, KWert4 float, KWert5 float, KWert6 float, KWert7 float, KWert8 float, KWert9 float);
create table ARPREIS (Artikelnummer varchar(30), Preistyp varchar(1), TypNummer varchar(20), Menge float default 0, Preis money, Kalkulationswert float default 0,
  Steuertyp varchar(1), Waehrung varchar(3), Mengenstaffel varchar(20), VonDatum datetime, BisDatum datetime, GeaendertAm datetime);
create table GRUPPEN (Id varchar(2), Nummer varchar(20), Bezeichnung varchar(40), Zusatz varchar(40));
create table MENGRABP (Mengenrabatt varchar(20), AbMenge float, Rabatt float);
create table RABGRUP (Rabattgruppe varchar(20), Rabattyp smallint, Nummer varchar(30), Preisgruppe varchar(20), Mengenrabatt varchar(20), Rabatt float default 0, Rabatt2 float default 0);
create table ARTVARI (Artikelnummer varchar(30), Typ varchar(1), IdMerkmal int, IdAuspraegung int);
create table MERKMALD (Id int primary key, IdMerkmal int, Bezeichnung varchar(40));
create table ARTALTER (Artikelnummer varchar(30), Id varchar(2), AlternativArtikel varchar(30));
create table ZUBEHOER (Artikelnummer varchar(30), ArtArtikelnummer varchar(30), Pos smallint);
create table BILD (Blobkey varchar(40), Ordnung smallint, Bild image, AngelegtAm datetime, BearbeitetAm datetime);

-- Lager (LAGERP vor Version 12, LAGERPROTOKOLL ab 12)
create table LAGER (Lager varchar(10) primary key, Bezeichnung varchar(40), Sperrlager bit default 0);
create table LAGERBESTAND (Artikelnummer varchar(30), Lager varchar(10), Bestand float default 0, Reserviert float default 0);
create table LAGERPROTOKOLL (Artikelnummer varchar(30), Lager varchar(10), Menge float, AngelegtAm datetime);
create table LAGERP (Artikelnummer varchar(30), Code varchar(1), Menge float, BearbeitetAm datetime);

-- Journal und Dokumente (NOTIZ und CRM_DOKUMENTE vor Version 13)
create table JOURNAL (ID int primary key, KategorieID int, Bezeichnung varchar(80), Text text, AngelegtAm datetime, BearbeitetAm datetime);
create table JOURNALLINK (JournalID int, Blobkey varchar(2), SchluesselID int, Schluessel varchar(40));
create table KATEGORIE (ID int primary key, Kategorie varchar(40), Beschreibung varchar(80));
create table DOKUMENT (JournalID int, Dateiname varchar(255), Dokument image);
create table NOTIZ (ID int primary key, Blobkey varchar(40), KategorieID int, Text text, BearbeitetAm datetime);
create table CRM_DOKUMENTE (NotizID int, Dateiname varchar(255), Dokument image);

-- Kunden und Adressen (Tabellenobjekt KU ist KUNDEN, AD ist ADRESS)
create table KUNDEN (Nummer varchar(20) primary key, Anrede varchar(20), Vorname varchar(40), Name varchar(60), Firma varchar(80), Zusatz varchar(60), Strasse varchar(60),
  Plz varchar(10), Ort varchar(40), Land varchar(3), Telefon1 varchar(30), Telefon2 varchar(30), Telefon3 varchar(30), Fax varchar(30), EMail varchar(80),
  Preisgruppe smallint, Preistyp varchar(1), Preisverweis varchar(20), Rabattgruppe varchar(20), SonderRabatt float default 0, Zahlungsbedingung varchar(10),
  StandardLieferadresse int, CRM_AdressenID int, StandardAnsprechpartner int, ShopAktiv bit default 0, ShopBenutzer varchar(80), ShopPasswort varchar(80),
  Inaktiv bit default 0, AngelegtAm datetime, BearbeitetAm datetime);
create table ECOMKUNDEN (Kundennummer varchar(20) primary key, ShopAktiv bit default 0);
create table ADRESS (Adresse int primary key, Adresstyp varchar(30), Anrede varchar(20), Vorname varchar(40), Name varchar(60), Firma varchar(80), Zusatz varchar(60),
  Zusatz2 varchar(60), Zusatz3 varchar(60), Strasse varchar(60), PLZ varchar(10), Ort varchar(40), Land varchar(3), Telefon varchar(30), Telefon2 varchar(30),
  Telefon3 varchar(30), Fax varchar(30), EMail varchar(80), ShopBenutzer varchar(80), ShopPasswort varchar(80), AngelegtAm datetime, BearbeitetAm datetime);
create table CRM_ADRESSEN (Id int primary key, Hauptadresse int, Anrede varchar(20), Vorname varchar(40), Name varchar(60), Zusatz varchar(60), Strasse varchar(60),
  PLZ varchar(10), Ort varchar(40), Land varchar(3), Telefon1 varchar(30), Telefon2 varchar(30), Telefon3 varchar(30), Fax varchar(30), Email varchar(80),
  ShopBenutzer varchar(80), ShopPasswort varchar(80));

-- Belege
create table BELEG (Belegtyp varchar(2), Belegnummer varchar(20), Datum datetime, Adressnummer varchar(20), Anrede varchar(20), Vorname varchar(40), Name varchar(60),
  Firma varchar(80), Zusatz varchar(60), Zusatz2 varchar(60), Zusatz3 varchar(60), Strasse varchar(60), Plz varchar(10), Ort varchar(40), Land varchar(3),
  EMail varchar(80), Anzeigename varchar(120), IhrAuftrag varchar(40), IhrAuftragVom datetime, IhrZeichen varchar(40), UnserZeichen varchar(40),
  Mitarbeiter varchar(20), Vertreter varchar(20), Zahlungsbedingung varchar(10), Zahlungsziel smallint, Zahlungszieltyp varchar(1), Lieferbedingung varchar(10),
  Liefertermin datetime, Preisgruppe smallint, PreisTyp varchar(1), Rabattgruppe varchar(20), Belegrabatt float default 0, Waehrungscode varchar(3),
  Netto money default 0, Steuer money default 0, Brutto money default 0, EuroNetto money, EuroSteuer money, EuroBrutto money, FremdwaehrungNetto money,
  FremdwaehrungSteuer money, FremdwaehrungBrutto money, Erloes money, ErloesEuro money, Gewicht float, RundungBel smallint, RundungPos smallint,
  Status smallint default 0, UebernahmeOffen bit default 1, LText1 varchar(80), LText2 varchar(80), Kopftext text, Fusstext text, AngelegtAm datetime,
  BearbeitetAm datetime, primary key (Belegtyp, Belegnummer));
create table BELEGP (Kennung varchar(40) primary key, Belegtyp varchar(2), Belegnummer varchar(20), Posnummer smallint, Hauptkennung varchar(40), Zeilentyp varchar(1),
  Artikelnummer varchar(30), Bezeichnung varchar(80), Zusatz varchar(80), Postext text, Menge float, Eingabemenge float, EditMenge float, Mengeneinheit varchar(10),
  Preismenge float, Preismengeneinheit varchar(10), Preiseinheit float, Einzelpreis money, Rabatt float, Rabatt2 float, Gesamtpreis money, Netto money,
  NettoEuro money, RNetto money, RNettoEuro money, Steuerprozent float, Gewicht float, Rabattfaehig bit, Skontofaehig bit, SerieCharge varchar(40),
  Status smallint, Termin datetime, Uebernahme float, UebernahmeOffen float, Verwendet float, Vorgaenger varchar(40), Frei1 varchar(80), Frei2 varchar(80),
  FreiDatum datetime, FreiZahl float);
create table BELEG_EXTRA (Belegtyp varchar(2), Belegnummer varchar(20), Shopname varchar(40), Lieferhinweis text, primary key (Belegtyp, Belegnummer));
create table BELEGP_EXTRA (Kennung varchar(40) primary key, Belegtyp varchar(2), Belegnummer varchar(20), Hinweis varchar(255));
create table PAKET (Belegtyp varchar(2), Belegnummer varchar(20), Zaehler smallint, Paketnummer varchar(40), Gewicht float);

-- Beispielmandant
insert into MANDANT values ('DEMO', 'Demo Handel GmbH', 'EUR', 1);
insert into OPTIONEN values ('System.Version.Hauptversion', '15'), ('System.Version.Unterversion1', '1'), ('System.Version.Unterversion2', '0');
insert into INIFILES values ('MANDANT.INI', 'RUNDUNG', 'FAKTEP', '2');
insert into BELARTEN values ('A', 1, 'Angebot', 'Angebot', 'KU', 0, 0, 'A', 1, 0, 1), ('B', 2, 'Auftrag', 'Auftragsbestätigung', 'KU', 0, 0, 'B', 1, 0, 1),
  ('L', 3, 'Lieferschein', 'Lieferschein', 'KU', 0, -1, 'L', 1, 0, 1), ('R', 4, 'Rechnung', 'Rechnung', 'KU', 1, 0, 'R', 1, 0, 1);

insert into ART values
  (1, '1000', 'Kaffeebecher', '350 ml, weiß', 'BECHER', '4012345000017', 'TASSEN', 'Keramik Nord', '11', null, null, 'STAFFEL1', 'Stk', 1, 0.4, 1, 1, 1, 0, 0, '2024-01-10T09:00:00', '2024-03-01T10:00:00'),
  (2, '1001-ROT', 'T-Shirt rot', 'Baumwolle', 'SHIRT ROT', '4012345000024', 'TEXTIL', 'Stoffwerk', '20', '1001', null, null, 'Stk', 1, 0.2, 1, 1, 1, 0, 0, '2024-01-10T09:00:00', '2024-03-01T10:00:00'),
  (3, '1001-BLAU', 'T-Shirt blau', 'Baumwolle', 'SHIRT BLAU', '4012345000031', 'TEXTIL', 'Stoffwerk', '20', '1001', '1001-ROT', null, 'Stk', 1, 0.2, 1, 1, 1, 0, 0, '2024-01-10T09:00:00', '2024-03-01T10:00:00'),
  (4, '2000', 'Untersetzer', 'Kork, 4 Stück', 'KORK', '4012345000048', 'ZUBEHOER', 'Keramik Nord', '11', null, null, null, 'Set', 1, 0.1, 1, 1, 0, 0, 0, '2024-01-10T09:00:00', '2024-03-01T10:00:00'),
  (5, '9999', 'Diverses', null, 'DIVERSES', null, null, null, null, null, null, null, 'Stk', 1, 0, 1, 0, 1, 0, 0, '2024-01-10T09:00:00', '2024-01-10T09:00:00');
insert into ART_EXTRA values ('1000', 'Steinzeug', 'Spülmaschinenfest');
insert into TEXT values ('AL1000', 'Großer Kaffeebecher aus Steinzeug.', '<p>Großer Kaffeebecher aus <b>Steinzeug</b>.</p>'), ('AB1000', 'Becher 350 ml', '<p>Becher 350 ml</p>'),
  ('AL1001-ROT', 'T-Shirt aus Baumwolle, rot.', null), ('AL1001-BLAU', 'T-Shirt aus Baumwolle, blau.', null), ('AL2000', 'Vier Untersetzer aus Kork.', null);
insert into ARTBEZ values ('1000', 'en', 'Coffee mug', '350 ml, white', 'Large stoneware coffee mug.', 'Mug 350 ml', '<p>Large stoneware coffee mug.</p>', '<p>Mug 350 ml</p>'),
  ('1001-ROT', 'en', 'T-shirt red', 'Cotton', 'Cotton t-shirt, red.', null, null, null), ('1001-BLAU', 'en', 'T-shirt blue', 'Cotton', 'Cotton t-shirt, blue.', null, null, null),
  ('2000', 'en', 'Coasters', 'Cork, set of 4', 'Four cork coasters.', null, null, null);
insert into USDETAIL values (1, '2007-01-01T00:00:00', 19, 'Normal'), (1, '2020-07-01T00:00:00', 16, 'Normal (befristet)'), (1, '2021-01-01T00:00:00', 19, 'Normal'), (2, '2007-01-01T00:00:00', 7, 'Ermäßigt');
insert into KALKULAT values ('STD', 'Standard', 50, 0, 40, 0, 0, 'A', 1, 0, 20, null, null, null, null, null, null, null);
insert into ARKALK values ('1000', null, 'E', 4, 4.1, 4.05, 3.9, 4.2, 10, 0, 150, 0, null, 12.5, -1, 0, '2024-03-01T10:00:00'),
  ('1001-ROT', 'STD', 'M', 6, 6.4, 6.2, 5.9, 6.5, 0, 0, 0, 0, null, 13.02, 1, 0, '2024-03-01T10:00:00'),
  ('1001-BLAU', 'STD', 'M', 6, 6.4, 6.2, 5.9, 6.5, 0, 0, 0, 0, null, 13.02, 1, 0, '2024-03-01T10:00:00'),
  ('2000', null, 'E', 1, 1, 1, 1, 1, 0, 0, 0, 0, null, 3.5, -1, 0, '2024-03-01T10:00:00'),
  ('9999', null, 'E', 0, 0, 0, 0, 0, 0, 0, 0, 0, null, 0, -1, 0, '2024-01-10T09:00:00');
insert into ARPREIS values ('1000', 'G', '1', 0, 14.9, 0, 'B', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('1000', 'G', '1', 10, 13.9, 0, 'B', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('1000', 'G', '2', 0, 9, 0, 'N', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('1000', 'K', '10002', 0, 8.5, 0, 'N', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('1001-ROT', 'G', '1', 0, 15.49, 0, 'B', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('1001-ROT', 'G', '2', 0, 10.42, 20, 'N', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('2000', 'G', '1', 0, 4.5, 0, 'B', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('2000', 'G', '2', 0, 2.8, 0, 'N', 'EUR', null, '2024-01-01T00:00:00', null, '2024-03-01T10:00:00'),
  ('9999', 'G', '1', 0, 0, 0, 'B', 'EUR', null, '2024-01-01T00:00:00', null, '2024-01-10T09:00:00');
insert into GRUPPEN values ('PG', '1', 'Endkunden', 'BRUTTO'), ('PG', '2', 'Händler', 'NETTO');
insert into MENGRABP values ('STAFFEL1', 5, -5), ('STAFFEL1', 20, -10);
insert into RABGRUP values ('H', 2, 'TASSEN', '2', 'STAFFEL1', 3, 0);
insert into ARTVARI values ('1001-ROT', 'V', 1, 11), ('1001-BLAU', 'V', 1, 12);
insert into MERKMALD values (11, 1, 'Rot'), (12, 1, 'Blau');
insert into ARTALTER values ('1000', 'ZH', '2000');
insert into ZUBEHOER values ('1000', '2000', 1);
insert into BILD values ('AR1000', 1, X'89504E470D0A1A0A0000000D4948445200000001000000010806000000', '2024-01-10T09:00:00', '2024-01-10T09:00:00');
insert into LAGER values ('1', 'Hauptlager', 0), ('9', 'Sperrlager', 1);
insert into LAGERBESTAND values ('1000', '1', 25, 3), ('1000', '9', 2, 0), ('1001-ROT', '1', 10, 0), ('1001-BLAU', '1', 4, 1), ('2000', '1', 100, 0);
insert into LAGERPROTOKOLL values ('1000', '1', 25, '2024-03-01T10:00:00');
insert into KATEGORIE values (1, 'Datenblatt', 'Technisches Datenblatt');
insert into JOURNAL values (1, 1, 'Datenblatt Kaffeebecher', 'Datenblatt', '2024-01-10T09:00:00', '2024-01-10T09:00:00');
insert into JOURNALLINK values (1, 'AR', 1, '1000');
insert into DOKUMENT values (1, 'Datenblatt_1000.pdf', X'255044462D312E340A');

insert into KUNDEN values
  ('10001', 'Frau', 'Erika', 'Mustermann', null, null, 'Musterstraße 1', '12345', 'Berlin', 'DE', '030 123456', null, null, null, 'erika@example.com',
   1, 'B', null, null, 0, '14T', 1, 100, 101, 1, 'erika@example.com', 'geheim', 0, '2024-01-15T08:00:00', '2024-01-15T08:00:00'),
  ('10002', 'Herr', 'Max', 'Beispiel', 'Beispiel GmbH', null, 'Hauptstraße 5', '80331', 'München', 'DE', '089 987654', null, null, '089 987655', 'einkauf@beispiel.example',
   2, 'N', null, 'H', 2, '30T', 2, 200, 201, 1, 'beispiel', 'geheim', 0, '2024-01-20T08:00:00', '2024-01-20T08:00:00');
insert into ECOMKUNDEN values ('10001', 1), ('10002', 1);
insert into ADRESS values
  (1, 'KUL10001', 'Frau', 'Erika', 'Mustermann', null, null, null, null, 'Gartenweg 2', '12347', 'Berlin', 'DE', null, null, null, null, null, null, null, '2024-01-15T08:00:00', '2024-01-15T08:00:00'),
  (2, 'KUL10002', 'Herr', 'Max', 'Beispiel', 'Beispiel GmbH', 'Lager', null, null, 'Industriestraße 9', '85748', 'Garching', 'DE', null, null, null, null, null, null, null, '2024-01-20T08:00:00', '2024-01-20T08:00:00'),
  (3, 'QB100001', 'Frau', 'Erika', 'Mustermann', null, null, null, null, 'Gartenweg 2', '12347', 'Berlin', 'DE', null, null, null, null, null, null, null, '2024-05-02T10:00:00', '2024-05-02T10:00:00');
insert into CRM_ADRESSEN values (101, 100, 'Frau', 'Erika', 'Mustermann', null, 'Musterstraße 1', '12345', 'Berlin', 'DE', '030 123456', null, null, null, 'erika@example.com', null, null),
  (201, 200, 'Herr', 'Max', 'Beispiel', 'Geschäftsführer', 'Hauptstraße 5', '80331', 'München', 'DE', '089 987654', null, null, null, 'max@beispiel.example', 'max', 'geheim'),
  (202, 200, 'Frau', 'Anna', 'Einkauf', 'Einkauf', 'Hauptstraße 5', '80331', 'München', 'DE', '089 987656', null, null, null, 'anna@beispiel.example', null, null);

insert into BELEG (Belegtyp, Belegnummer, Datum, Adressnummer, Anrede, Vorname, Name, Strasse, Plz, Ort, Land, EMail, Anzeigename, IhrAuftrag, IhrAuftragVom,
  Zahlungsbedingung, Preisgruppe, PreisTyp, Waehrungscode, Netto, Steuer, Brutto, EuroNetto, EuroSteuer, EuroBrutto, Erloes, ErloesEuro, Gewicht, Status,
  AngelegtAm, BearbeitetAm)
  values ('B', '100001', '2024-05-02T00:00:00', '10001', 'Frau', 'Erika', 'Mustermann', 'Musterstraße 1', '12345', 'Berlin', 'DE', 'erika@example.com',
  'Erika Mustermann', 'W-5001', '2024-05-01T00:00:00', '14T', 1, 'B', 'EUR', 28.82, 5.48, 34.3, 28.82, 5.48, 34.3, 28.82, 28.82, 0.9, 0,
  '2024-05-02T10:00:00', '2024-05-02T10:00:00');
insert into BELEGP (Kennung, Belegtyp, Belegnummer, Posnummer, Zeilentyp, Artikelnummer, Bezeichnung, Zusatz, Menge, Eingabemenge, Mengeneinheit, Preismenge,
  Preiseinheit, Einzelpreis, Rabatt, Rabatt2, Gesamtpreis, Netto, NettoEuro, RNetto, RNettoEuro, Steuerprozent, Gewicht, Rabattfaehig, Skontofaehig, Status,
  UebernahmeOffen, Frei1)
  values ('6F1C2D8A-0B1E-4C55-9E77-3A0D1B2C3D01', 'B', '100001', 1, 'A', '1000', 'Kaffeebecher', '350 ml, weiß', 2, 2, 'Stk', 2, 1, 14.9, 0, 0, 29.8, 25.04,
  25.04, 25.04, 25.04, 19, 0.8, 1, 1, 0, 2, 'Geschenk'),
  ('6F1C2D8A-0B1E-4C55-9E77-3A0D1B2C3D02', 'B', '100001', 2, 'A', '2000', 'Untersetzer', 'Kork, 4 Stück', 1, 1, 'Set', 1, 1, 4.5, 0, 0, 4.5, 3.78, 3.78, 3.78,
  3.78, 19, 0.1, 1, 1, 0, 1, null);
insert into BELEG_EXTRA values ('B', '100001', 'Demo-Shop', 'Bitte beim Nachbarn abgeben');
insert into PAKET values ('B', '100001', 1, '00340434161094042557', 0.9);

-- Kundenexport: ein Nettobeleg (Preistyp N) des Kunden 10002
insert into BELEG (Belegtyp, Belegnummer, Datum, Adressnummer, Anrede, Vorname, Name, Firma, Strasse, Plz, Ort, Land, Zahlungsbedingung, Preisgruppe, PreisTyp,
  Rabattgruppe, Waehrungscode, Netto, Steuer, Brutto, EuroNetto, EuroSteuer, EuroBrutto, Erloes, ErloesEuro, Gewicht, Status, AngelegtAm, BearbeitetAm)
  values ('R', '100001', '2024-06-10T00:00:00', '10002', 'Herr', 'Max', 'Beispiel', 'Beispiel GmbH', 'Hauptstraße 5', '80331', 'München', 'DE', '30T', 2, 'N',
  'H', 'EUR', 8.4, 1.6, 10, 8.4, 1.6, 10, 8.4, 8.4, 0.3, 0, '2024-06-10T09:00:00', '2024-06-10T09:00:00');
insert into BELEGP (Kennung, Belegtyp, Belegnummer, Posnummer, Zeilentyp, Artikelnummer, Bezeichnung, Zusatz, Menge, Eingabemenge, Mengeneinheit, Preismenge,
  Preiseinheit, Einzelpreis, Rabatt, Rabatt2, Gesamtpreis, Netto, NettoEuro, RNetto, RNettoEuro, Steuerprozent, Gewicht, Rabattfaehig, Skontofaehig, Status,
  UebernahmeOffen)
  values ('6F1C2D8A-0B1E-4C55-9E77-3A0D1B2C3D03', 'R', '100001', 1, 'A', '2000', 'Untersetzer', 'Kork, 4 Stück', 3, 3, 'Set', 3, 1, 2.8, 0, 0, 8.4, 8.4, 8.4,
  8.4, 8.4, 19, 0.3, 1, 1, 0, 0);
