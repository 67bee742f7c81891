-- The app database DataGenerator.db that DbModel opens ("Data Source=DataGenerator.db", next to the program).
-- Tables as DbModel maps its five models (EF Core conventions); IsPredefined as in DbModelModelSnapshot.
-- The shipped DataGenerator.db is generated from this script; after changing it, run in this folder:
--   rm -f DataGenerator.db && python3 -c "import sqlite3; sqlite3.connect('DataGenerator.db').executescript(open('DataGenerator.db.sql').read())"

CREATE TABLE "CharacterSets" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_CharacterSets" PRIMARY KEY AUTOINCREMENT,
    "AllowedCharacters" TEXT NULL,
    "Name" TEXT NULL,
    "Description" TEXT NULL,
    "IsPredefined" INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE "Connections" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Connections" PRIMARY KEY AUTOINCREMENT,
    "ConnectionString" TEXT NULL,
    "LastUsed" TEXT NOT NULL,
    "Configuration" BLOB NULL,
    "IsAnalysisMode" INTEGER NOT NULL,
    "DefaultValues" TEXT NULL,
    "Name" TEXT NULL
);

CREATE TABLE "Dictionaries" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_Dictionaries" PRIMARY KEY AUTOINCREMENT,
    "DataType" INTEGER NOT NULL,
    "Group" TEXT NULL,
    "Min" TEXT NULL,
    "Max" TEXT NULL,
    "Name" TEXT NULL,
    "Description" TEXT NULL,
    "IsPredefined" INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE "RegularExpressions" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_RegularExpressions" PRIMARY KEY AUTOINCREMENT,
    "Definition" TEXT NULL,
    "Name" TEXT NULL,
    "Description" TEXT NULL,
    "IsPredefined" INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE "DictionaryValues" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_DictionaryValues" PRIMARY KEY AUTOINCREMENT,
    "Value" TEXT NULL,
    "DictionaryId" INTEGER NOT NULL,
    "Description" TEXT NULL,
    "Distribution" REAL NULL,
    CONSTRAINT "FK_DictionaryValues_Dictionaries_DictionaryId" FOREIGN KEY ("DictionaryId") REFERENCES "Dictionaries" ("Id") ON DELETE CASCADE
);

CREATE INDEX "IX_DictionaryValues_DictionaryId" ON "DictionaryValues" ("DictionaryId");

-- Character sets of the random string generator; Id 4 is StandardValues.StringCharacterSetId.
INSERT INTO "CharacterSets" ("Id", "Name", "Description", "AllowedCharacters", "IsPredefined") VALUES
    (1, 'Lowercase letters', 'a to z', 'abcdefghijklmnopqrstuvwxyz', 1),
    (2, 'Uppercase letters', 'A to Z', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 1),
    (3, 'Letters', 'a to z and A to Z', 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ', 1),
    (4, 'Letters and digits', 'a to z, A to Z and 0 to 9', 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789', 1),
    (5, 'Digits', '0 to 9', '0123456789', 1),
    (6, 'Hexadecimal digits', '0 to 9 and A to F', '0123456789ABCDEF', 1),
    (7, 'Letters, digits and punctuation', 'Printable ASCII characters without space', 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!"#$%&''()*+,-./:;<=>?@[\]^_`{|}~', 1);

-- Regular expressions of the RegExp string generator (Fare's Xeger syntax); Id 1 is StandardValues.StringRegularExpressionId.
INSERT INTO "RegularExpressions" ("Id", "Name", "Description", "Definition", "IsPredefined") VALUES
    (1, 'Word', 'A capitalised word of 3 to 15 letters', '[A-Z][a-z]{2,14}', 1),
    (2, 'E-mail address', 'name.surname@domain.com', '[a-z]{3,10}\.[a-z]{3,10}@[a-z]{3,8}\.(com|net|org)', 1),
    (3, 'Phone number', 'International phone number', '\+[1-9][0-9]{1,2} [0-9]{3} [0-9]{3} [0-9]{3}', 1),
    (4, 'Postal code', 'US ZIP code, optionally with the +4 part', '[0-9]{5}(-[0-9]{4})?', 1),
    (5, 'Web address', 'https://www.domain.com', 'https://www\.[a-z]{3,12}\.(com|net|org)', 1),
    (6, 'IPv4 address', 'Four numbers 0 to 255 separated by dots', '(25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])(\.(25[0-5]|2[0-4][0-9]|1[0-9]{2}|[1-9]?[0-9])){3}', 1),
    (7, 'Date', 'yyyy-MM-dd between 1900 and 2099', '(19|20)[0-9]{2}-(0[1-9]|1[0-2])-(0[1-9]|1[0-9]|2[0-8])', 1),
    (8, 'Colour', 'Hexadecimal RGB colour', '\#[0-9A-F]{6}', 1);
