-- The tables and columns that ExportProducts' query reads.
CREATE TABLE IF NOT EXISTS tbl_famille (
  num_fam INT PRIMARY KEY,
  des VARCHAR(100)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS tbl_ss_famille (
  num_ss_fam INT PRIMARY KEY,
  des VARCHAR(100)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS corres_des (
  des_coresp INT PRIMARY KEY,
  position VARCHAR(10),
  chp_des VARCHAR(100),
  chp_des_longue VARCHAR(255),
  prix_carte DECIMAL(10,3),
  chp_fam INT,
  chp_ss_fam INT,
  chp_tare INT,
  tva1 VARCHAR(10),
  code_ean VARCHAR(20),
  chp_balance INT,
  chp_cat INT,
  deleted INT NOT NULL DEFAULT 0
) DEFAULT CHARSET = utf8mb4;
