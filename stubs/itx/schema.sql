-- Stand-in for the ITX Oracle database: only the tables and columns that GB12's queries read.
-- Keys and dates are text, quantities numbers in hundredths, Chinese text as ITX holds it
-- (the GB2312 bytes read as ISO-8859-1).
CREATE TABLE IF NOT EXISTS ABPOS (ABPMANDANT text, ABPAUFKRS text, ABPAUFLFD text, ABPAUFPOS text, ABPAUFART text,
    ABPART text, ABPVAR text, ABPFARBE text, ABPERLKZ text, ABPERLDAT text);
CREATE TABLE IF NOT EXISTS GAAUF (GAMANDANT text, GAAUFKRS text, GAAUFLFD text, GAAUFPOS text, GAART text, GAVAR text,
    GAFARBE text, GAKG1 numeric, GAKG2 numeric, GAKG3 numeric, GAKG4 numeric, GAKG5 numeric, GAKG6 numeric, GAKG7 numeric);
CREATE TABLE IF NOT EXISTS GSDAT (GSMANDANT text, GSART text, GSVAR text, GSAGARNNR text);
CREATE TABLE IF NOT EXISTS ABAUFM (ABAAUFKRS text, ABAAUFLFD text, ABAAUFPOS text,
    ABAVKAUFKRS text, ABAVKAUFLFD text, ABAVKAUFPOS text);
CREATE TABLE IF NOT EXISTS VKPOS (VKPMANDANT text, VKPAUFKRS text, VKPAUFLFD text, VKPAUFPOS text,
    VKPKUNDNR text, VKPNEUDAT text, VKPWUTERM text);
CREATE TABLE IF NOT EXISTS KDSTAMM (KDMANDANT text, KDKUNDNR text, KDKUNDNA text);
CREATE TABLE IF NOT EXISTS ZUTEI (ZUMANDANT text, ZUAUFKRS text, ZUAUFLFD text, ZUAUFPOS text,
    ZUPARTIE text, ZUEINTKG numeric, ZUNEUDAT text);
CREATE TABLE IF NOT EXISTS GPDAT (GPPARTIE text, GPSPPART text);
