CREATE TABLE IF NOT EXISTS WebServiceCatalog (
    ServiceId serial PRIMARY KEY,
    ServiceName varchar(100) NOT NULL,
    ServiceVersion varchar(20) NOT NULL,
    ServiceType integer NOT NULL,
    ServiceLocation varchar(400)
);
