CREATE TABLE ClientPotok (
    Id INTEGER PRIMARY KEY,
    Phone TEXT
);

CREATE TABLE ClientPotokRequisites (
    ClientId INTEGER PRIMARY KEY REFERENCES ClientPotok (Id),
    Inn TEXT,
    ShortName TEXT,
    FullName TEXT,
    Surname TEXT,
    Name TEXT,
    Patron TEXT,
    Email TEXT,
    Plate TEXT,
    LegalAddresssZipCode TEXT,
    LegalAddressRegionName TEXT,
    LegalAddressCity TEXT,
    LegalAddressStreet TEXT,
    LegalAddressHouse TEXT,
    FactAddresssZipCode TEXT,
    FactAddressRegionName TEXT,
    FactAddressCity TEXT,
    FactAddressStreet TEXT,
    FactAddressHouse TEXT,
    BankName TEXT,
    BankBik TEXT,
    BankCorrAccaunt TEXT,
    BankAccaunt TEXT
);

CREATE TABLE ClientPotokComment (
    Id INTEGER PRIMARY KEY,
    ClientId INTEGER NOT NULL REFERENCES ClientPotok (Id),
    Text TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    DateCreate TEXT NOT NULL
);

CREATE TABLE ClientSteps (
    ClientId INTEGER PRIMARY KEY REFERENCES ClientPotok (Id),
    Steps TEXT NOT NULL DEFAULT '00000000000' CHECK (length(Steps) = 11)
);

CREATE TABLE InvoiceOkep (
    Id INTEGER PRIMARY KEY,
    ClientId INTEGER NOT NULL REFERENCES ClientPotok (Id),
    Number TEXT
);

CREATE TABLE ClientPotokContract (
    Id INTEGER PRIMARY KEY,
    ClientId INTEGER NOT NULL REFERENCES ClientPotok (Id)
);

CREATE TABLE ClientPotokScan (
    ClientId INTEGER NOT NULL REFERENCES ClientPotok (Id),
    Number INTEGER NOT NULL,
    Image BLOB NOT NULL,
    PRIMARY KEY (ClientId, Number)
);
