-- Schema and seed data of the office server stand-in, applied to a fresh database at start.
-- Dates are relative to today: date('now','localtime','+N day').

-- == shared: service, areas, staff, service users, contracts and rota entries ==
CREATE TABLE service (version INTEGER, customer TEXT);
INSERT INTO service VALUES (1025, 'Acme Care');

CREATE TABLE areas (name TEXT PRIMARY KEY);
INSERT INTO areas VALUES ('North'), ('South');

-- Job-function groups ("sub areas").
CREATE TABLE job_groups (id INTEGER PRIMARY KEY, description TEXT, job_function TEXT, area TEXT);
INSERT INTO job_groups VALUES (1, 'Carers North', 'Carer', 'North'), (2, 'Carers South', 'Carer', 'South'),
  (3, 'Seniors North', 'Senior Carer', 'North');

-- Staff. colour is a signed 32-bit ARGB int, as .NET Color.ToArgb gives.
CREATE TABLE employees (id INTEGER PRIMARY KEY, name TEXT, telephone TEXT, mobile TEXT, job_function TEXT,
  group_id INTEGER, area TEXT, unit TEXT, colour INTEGER, active INTEGER DEFAULT 1);
INSERT INTO employees VALUES
  (7, 'John Carer', '01111 111111', '07777 111111', 'Carer', 1, 'North', 'U7', -16744448, 1),
  (8, 'Jane Helper', '01111 222222', '07777 222222', 'Carer', 1, 'North', 'U8', -16776961, 1),
  (9, 'Sam Senior', '01111 333333', '07777 333333', 'Senior Carer', 3, 'North', 'U9', -8388480, 1),
  (10, 'Pat South', '01111 444444', '07777 444444', 'Carer', 2, 'South', 'U10', -23296, 1);

-- Service users. The table and column names are those of the SQL the app sends through GetSQLData.
CREATE TABLE TEMPLATE_1005 (DOC_ID INTEGER PRIMARY KEY, name TEXT, area TEXT, telephone TEXT, optional_jf INTEGER,
  qr_code TEXT, DORTALIAContact1Address1 TEXT, DORTALIAContact1Address2 TEXT, DORTALIAContact1Town TEXT,
  DORTALIAContact1County TEXT, DORTALIAContact1Postcode TEXT, DORTALIAContact1Telephone TEXT);
INSERT INTO TEMPLATE_1005 VALUES
  (101, 'Mary Smith', 'North', '01234 567890', 1, 'QR101', '1 High Street', '', 'Northtown', 'Northshire', 'NT1 1AA', '01234 567890'),
  (102, 'Albert Jones', 'North', '01234 567891', 1, 'QR102', '2 Mill Lane', 'Flat 3', 'Northtown', 'Northshire', 'NT1 2BB', '01234 567891'),
  (103, 'Edith Brown', 'South', '01234 567892', 2, 'QR103', '3 Church Road', '', 'Southville', 'Southshire', 'SV2 3CC', '01234 567892');

CREATE TABLE pay_rates (id INTEGER PRIMARY KEY, description TEXT);
INSERT INTO pay_rates VALUES (1, 'Standard'), (2, 'Weekend'), (3, 'Night');

-- Contract slots: the visits a care package asks for, every day from active_from.
-- next_segment links the first half of an overnight visit to its second half.
CREATE TABLE contract_slots (id INTEGER PRIMARY KEY, client_id INTEGER, description TEXT, start_min INTEGER,
  duration INTEGER, required INTEGER, group_id INTEGER, lock_call INTEGER DEFAULT 0, next_segment INTEGER DEFAULT 0,
  active_from TEXT DEFAULT '2000-01-01');
INSERT INTO contract_slots (id, client_id, description, start_min, duration, required, group_id) VALUES
  (501, 101, 'Morning call', 540, 30, 1, 1),
  (502, 101, 'Lunch call', 720, 30, 1, 1),
  (503, 102, 'Morning call', 600, 45, 2, 1),
  (504, 103, 'Tea call', 1020, 30, 1, 2);

-- Rota entries: visits (client_id > 0) and absences (client_id 0). day is 'yyyy-MM-dd'; start and
-- end are minutes from midnight. contract_id 0 marks an extra visit. pay_rate holds the rate text,
-- or a 'Cancelled…' state.
CREATE TABLE rota_entries (id INTEGER PRIMARY KEY, type TEXT DEFAULT 'Call', day TEXT, start_min INTEGER, end_min INTEGER,
  employee_id INTEGER, client_id INTEGER, contract_id INTEGER, group_id INTEGER, pay_rate TEXT DEFAULT 'Standard',
  notes TEXT DEFAULT '', lock_call INTEGER DEFAULT 0, description TEXT DEFAULT '');
INSERT INTO rota_entries (id, day, start_min, end_min, employee_id, client_id, contract_id, group_id) VALUES
  (9001, date('now','localtime'), 540, 570, 7, 101, 501, 1),
  (9002, date('now','localtime'), 720, 750, 7, 101, 502, 1),
  (9003, date('now','localtime'), 600, 645, 7, 102, 503, 1),
  (9004, date('now','localtime','+1 day'), 540, 570, 7, 101, 501, 1),
  (9005, date('now','localtime','-1 day'), 540, 570, 7, 101, 501, 1),
  (9006, date('now','localtime'), 1020, 1050, 10, 103, 504, 2);

-- Clockings sent by the app (MultiQRAndLocate, MultiLocateWithID).
CREATE TABLE clockings (id INTEGER PRIMARY KEY, wandtime TEXT, wand_id TEXT, client_id TEXT, unit TEXT,
  direction TEXT, latitude TEXT, longitude TEXT, geotime TEXT, appid TEXT, rota_id INTEGER, received TEXT);

-- == setup, login and areas ==

-- == clocking ==

-- == rota, visits and tasks ==

-- == care notes, service users, body map and assessments ==

-- == manager rota and summary ==

-- == reports, call log and alarms ==
