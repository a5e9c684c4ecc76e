-- The tables and the view GARLAVIO reads. Runs on SQL Server (batches split by GO) and, through
-- stubs/SqlServer, on SQLite.

-- A layout ("plano") of NumFilas x NumColumnas lockers, stacked in levels.
CREATE TABLE CasillerosXML (
    ID INT NOT NULL PRIMARY KEY,
    Seccion NVARCHAR(100),
    Ubicacion NVARCHAR(100),
    NumFilas INT NOT NULL,
    NumColumnas INT NOT NULL,
    NumCreados INT
);

-- One locker: CoordenadaX is its grid row, CoordenadaY its column, Orden its level; EstatusA is
-- 1 Sin Casillero, 2 Baja, 3 Asignado, 4 Disponible, 5 Reservado, and EstatusCas its name.
CREATE TABLE GARLAVIOCasilleros (
    ID INT NOT NULL PRIMARY KEY,
    PlanoID INT NOT NULL,
    Casillero INT,
    CasilleroTag NVARCHAR(20),
    CoordenadaX INT NOT NULL,
    CoordenadaY INT NOT NULL,
    Orden INT NOT NULL,
    EstatusA INT,
    EstatusCas NVARCHAR(20),
    Estatus NVARCHAR(10),
    Cliente INT,
    Membresia NVARCHAR(20),
    Cilindro NVARCHAR(20),
    Tipo NVARCHAR(20),
    Movimiento NVARCHAR(20),
    Saldo DECIMAL(12, 2)
);

-- The club's customers.
CREATE TABLE Cte (
    Cliente INT NOT NULL PRIMARY KEY,
    Socio NVARCHAR(20),
    PersonalNombres NVARCHAR(60),
    PersonalApellidoPaterno NVARCHAR(60),
    PersonalApellidoMaterno NVARCHAR(60)
);
GO

-- One row a locker, as the Excel export reads it.
CREATE VIEW GARLAVIODetalleCasilleros AS
SELECT GARLAVIOCasilleros.PlanoID, GARLAVIOCasilleros.Orden, GARLAVIOCasilleros.Casillero AS [No Casillero],
       GARLAVIOCasilleros.EstatusCas AS Estatus, GARLAVIOCasilleros.Tipo, GARLAVIOCasilleros.Cliente,
       ISNULL(PersonalNombres,'') + ' ' + ISNULL(PersonalApellidoPaterno,'') + ' ' + ISNULL(PersonalApellidoMaterno,'') AS Nombre,
       Cte.Socio, GARLAVIOCasilleros.Membresia, GARLAVIOCasilleros.Movimiento, GARLAVIOCasilleros.Saldo,
       CasillerosXML.Seccion, CasillerosXML.Ubicacion
FROM GARLAVIOCasilleros
INNER JOIN CasillerosXML ON GARLAVIOCasilleros.PlanoID = CasillerosXML.ID
LEFT OUTER JOIN Cte ON GARLAVIOCasilleros.Cliente = Cte.Cliente;
GO
