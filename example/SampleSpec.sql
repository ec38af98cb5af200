-- A small inch specification: tees of two families, a reducing tee and two reducers.
-- Each part's NominalDiameter is its first (largest) port; its last port is the outlet.
CREATE TABLE PnPBase(PnPID INTEGER PRIMARY KEY, PnPClassName TEXT);
CREATE TABLE Port(PnPID INTEGER PRIMARY KEY, PartId INTEGER, NominalDiameter REAL, NominalUnit TEXT);
CREATE TABLE Tee(PnPID INTEGER PRIMARY KEY, PartFamilyId TEXT, NominalDiameter REAL, NominalUnit TEXT, CatalogId TEXT);
CREATE TABLE ReducingTee(PnPID INTEGER PRIMARY KEY, PartFamilyId TEXT, NominalDiameter REAL, NominalUnit TEXT, CatalogId TEXT);
CREATE TABLE Reducer(PnPID INTEGER PRIMARY KEY, PartFamilyId TEXT, NominalDiameter REAL, NominalUnit TEXT, CatalogId TEXT);

INSERT INTO PnPBase VALUES (1, 'Tee'), (2, 'Tee'), (3, 'Tee'), (4, 'Tee'), (5, 'ReducingTee'), (6, 'Reducer'), (7, 'Reducer');
INSERT INTO Tee VALUES
  (1, 'aaaaaaaa-0000-0000-0000-00000000000a', 6, 'in', 'TEE-A-6'),
  (2, 'aaaaaaaa-0000-0000-0000-00000000000a', 4, 'in', 'TEE-A-4'),
  (3, 'aaaaaaaa-0000-0000-0000-00000000000a', 2, 'in', 'TEE-A-2'),
  (4, 'bbbbbbbb-0000-0000-0000-00000000000b', 6, 'in', 'TEE-B-6');
INSERT INTO ReducingTee VALUES (5, 'cccccccc-0000-0000-0000-00000000000c', 6, 'in', 'RTEE-6x4');
INSERT INTO Reducer VALUES
  (6, 'dddddddd-0000-0000-0000-00000000000d', 6, 'in', 'RED-6x4'),
  (7, 'dddddddd-0000-0000-0000-00000000000d', 4, 'in', 'RED-4x2');
INSERT INTO Port(PartId, NominalDiameter, NominalUnit) VALUES
  (1, 6, 'in'), (1, 6, 'in'), (1, 6, 'in'),
  (2, 4, 'in'), (2, 4, 'in'), (2, 4, 'in'),
  (3, 2, 'in'), (3, 2, 'in'), (3, 2, 'in'),
  (4, 6, 'in'), (4, 6, 'in'), (4, 6, 'in'),
  (5, 6, 'in'), (5, 6, 'in'), (5, 4, 'in'),
  (6, 6, 'in'), (6, 4, 'in'),
  (7, 4, 'in'), (7, 2, 'in');
