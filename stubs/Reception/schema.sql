-- Stand-in for the hotel reception system's (His Unikum) database, loaded into a local PostgreSQL
-- by start.sh. The client names no SQL of the reception system; these are the only tables and
-- columns WellaRix.exe reads and writes (CWndReception: InitializeDataGrid, Submit). Names are
-- quoted, as the client quotes them for the SQL Server type it connects with, so case is kept.

-- Guests staying in the hotel: the reception window lists those of the room asked for.
CREATE TABLE "Gostje" (
	"Id"		VARCHAR(20)	NOT NULL PRIMARY KEY,
	"Naziv"		VARCHAR(100)	NOT NULL,
	"Soba"		VARCHAR(10)	NOT NULL
);

-- Charges to a guest's room: one row per sale paid "Plačilo na recepcijo" (cost center from
-- Options/Reception/HisUnikum@sCostCenter, amount with VAT, time of the sale).
CREATE TABLE "Bremenitve" (
	"Id"			SERIAL		NOT NULL PRIMARY KEY,
	"Gost"			VARCHAR(20)	NOT NULL,
	"Soba"			VARCHAR(10)	NOT NULL,
	"StroskovnoMesto"	VARCHAR(20)	NOT NULL,
	"Znesek"		DECIMAL(18,2)	NOT NULL,
	"Datum"			TIMESTAMP	NOT NULL
);
