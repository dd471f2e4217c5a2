-- PostgreSQL schema behind the SQL Server stand-in: the table that Models/AppSettings.cs maps.
CREATE SCHEMA config;

CREATE TABLE config."AppSettings" (
    "Chave" varchar(50) PRIMARY KEY,
    "Valor" varchar(500) NOT NULL,
    "Tipo" varchar(100) NOT NULL
);
