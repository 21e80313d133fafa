-- Stand-in for the GIS Prestige database (the external system's Microsoft SQL Server database),
-- loaded into a local PostgreSQL by start.sh. Only the tables and columns WellaRix.exe reads and
-- writes (CPageGisPrestige: SqlTest, FillGisPrestigeStock, ImportDocuments). Names are quoted, as
-- the client quotes them for the SQL Server type ("MSSQL") the page stores, so case is kept.

-- Business units (poslovne enote): the page's stock grid, and the SqlTest check that this is a
-- GIS Prestige database.
CREATE TABLE "PoslovneEnote" (
	"Sifra"		VARCHAR(20)	NOT NULL PRIMARY KEY,
	"Naziv"		VARCHAR(100)	NOT NULL
);

-- Issued documents: 'RAC' invoice (imported as DocBox type 1), 'DOB' delivery note (type 3).
-- "Blagajna" is the ID (sId) of the DocBox cash register the document is imported to.
-- "Prenesen" 0 = waiting for import, 1 = imported; "DocBoxZaporedje" = the iSequence the service
-- gave the imported copy (both written by the import).
CREATE TABLE "Dokumenti" (
	"Id"			INTEGER		NOT NULL PRIMARY KEY,
	"Vrsta"			VARCHAR(3)	NOT NULL,
	"Stevilka"		VARCHAR(30)	NOT NULL,
	"Datum"			TIMESTAMP	NOT NULL,
	"PoslovnaEnota"		VARCHAR(20)	NULL,
	"Blagajna"		VARCHAR(20)	NOT NULL,
	"Kupec"			VARCHAR(100)	NULL,
	"KupecDavcna"		VARCHAR(20)	NULL,
	"KupecNaslov"		VARCHAR(100)	NULL,
	"Prenesen"		INTEGER		NOT NULL DEFAULT 0,
	"DocBoxZaporedje"	INTEGER		NULL
);

-- Document lines: quantity, unit price with VAT, discount in %, VAT rate in %.
CREATE TABLE "DokumentiPostavke" (
	"Dokument"	INTEGER		NOT NULL REFERENCES "Dokumenti" ("Id"),
	"Zaporedje"	INTEGER		NOT NULL,
	"Artikel"	VARCHAR(30)	NULL,
	"Naziv"		VARCHAR(100)	NOT NULL,
	"EnotaMere"	VARCHAR(10)	NULL,
	"Kolicina"	DECIMAL(18,4)	NOT NULL,
	"Cena"		DECIMAL(18,4)	NOT NULL,
	"Popust"	DECIMAL(9,4)	NOT NULL DEFAULT 0,
	"StopnjaDDV"	DECIMAL(9,2)	NOT NULL,
	PRIMARY KEY ("Dokument", "Zaporedje")
);
