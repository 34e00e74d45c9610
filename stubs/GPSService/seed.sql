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
-- Customers of the registration service (GetTabletSetupEx). server '' stands for this stand-in: the
-- server fills in its own host:port once it is listening. method is 'Both', 'QR Code' or 'Geolocation'.
CREATE TABLE customers (code TEXT PRIMARY KEY, server TEXT, project INTEGER, timeout INTEGER, method TEXT,
  name TEXT, colour TEXT, logo TEXT, text_colour TEXT);
INSERT INTO customers VALUES ('ACME01', '', 1, 300, 'Both', 'Acme Care', '#2E86C1', '', '#000000');

-- Log-in users. password is the user's password; password_form says how W8NFCUsersByName sends it:
-- 'enc' (encrypted, checked by prefix, passwords over 8 characters) or 'hash' (the legacy sum of
-- character code x position). set_ids lists permission_sets; employee_id is the DID (0 = none).
CREATE TABLE users (id INTEGER PRIMARY KEY, name TEXT UNIQUE COLLATE NOCASE, password TEXT, password_form TEXT,
  set_ids TEXT, employee_id INTEGER, online INTEGER DEFAULT 1);
INSERT INTO users VALUES
  (1, 'Manager', 'Manager2024!', 'enc', '1', 9, 1),
  (2, 'John Carer', 'Carer2024!', 'enc', '2', 7, 1),
  (3, 'Visitor', 'Visitor2024', 'hash', '3', 0, 1);

-- Permission sets: the areas each grants (granted 0 lists the area switched off) and its PDA rights
-- (0 none, 1 read, 2 full).
CREATE TABLE permission_sets (id INTEGER PRIMARY KEY, description TEXT);
INSERT INTO permission_sets VALUES (1, 'Managers'), (2, 'Carers North'), (3, 'Visitors');
CREATE TABLE set_areas (set_id INTEGER, area TEXT, granted INTEGER);
INSERT INTO set_areas VALUES (1, 'North', 1), (1, 'South', 1), (2, 'North', 1), (2, 'South', 0), (3, 'North', 0), (3, 'South', 0);
CREATE TABLE set_pda (set_id INTEGER, name TEXT, value INTEGER);
INSERT INTO set_pda SELECT 1, column1, 2 FROM (VALUES ('Care Plans'), ('Risk Assessments'), ('Health Assessments'),
  ('Body Map'), ('Social Care'), ('Readings'), ('Staff Details'), ('DCM'), ('Rota'), ('Evaluations'), ('Messages'),
  ('Optimised'), ('Clients'), ('Alarms'));
INSERT INTO set_pda VALUES (2, 'Care Plans', 2), (2, 'Risk Assessments', 2), (2, 'Health Assessments', 2), (2, 'Body Map', 2),
  (2, 'Social Care', 2), (2, 'Evaluations', 2), (2, 'Rota', 1), (2, 'Messages', 1), (2, 'Clients', 2), (2, 'Alarms', 1),
  (3, 'Clients', 2);


-- == clocking ==

-- == rota, visits and tasks ==
-- Two more visits of John Carer (7): a cancelled one today, a time-critical (locked) one tomorrow.
INSERT INTO rota_entries (id, day, start_min, end_min, employee_id, client_id, contract_id, group_id, pay_rate, lock_call, notes) VALUES
  (9101, date('now','localtime'), 960, 990, 7, 102, 0, 1, 'Cancelled', 0, 'Family visiting'),
  (9102, date('now','localtime','+1 day'), 780, 810, 7, 102, 0, 1, 'Standard', 1, 'Medication must be given by 13:15');

-- Notes kept on a service user, by heading (ACCESS NOTES, KEY SAFE NUMBER, CONTACT, MEDICAL, DOCTOR), in order.
CREATE TABLE client_notes (client_id INTEGER, heading TEXT, line TEXT, ord INTEGER);
INSERT INTO client_notes VALUES
  (101, 'ACCESS NOTES', 'Use the back door; ring twice', 1), (101, 'KEY SAFE NUMBER', '4321', 2),
  (101, 'CONTACT', 'Daughter Susan Smith 07700 900101', 3), (101, 'MEDICAL', 'Type 2 diabetes; check sugar level before lunch', 4),
  (101, 'DOCTOR', 'Dr Patel, Northtown Surgery 01234 500100', 5),
  (102, 'ACCESS NOTES', 'Flat 3 is on the first floor; lift code 1970', 1), (102, 'KEY SAFE NUMBER', '8765', 2),
  (102, 'MEDICAL', 'Hip replacement; two carers to transfer', 3), (102, 'DOCTOR', 'Dr Patel, Northtown Surgery 01234 500100', 4),
  (103, 'ACCESS NOTES', 'Front door, key under the mat is NOT to be used', 1), (103, 'CONTACT', 'Son Mark Brown 07700 900103', 2);

-- Care tasks of a service user, their alarms (one per day due; outstanding until actioned or moved on
-- by a postponement) and the reviews carers have made of them.
CREATE TABLE care_tasks (id INTEGER PRIMARY KEY, client_id INTEGER, description TEXT, time TEXT);
INSERT INTO care_tasks VALUES (601, 101, 'Check blood sugar', '12:00'), (602, 101, 'Change dressing on left leg', '09:00'),
  (603, 102, 'Fill in fluid chart', '10:00'), (604, 103, 'Apply skin cream', '17:00');
CREATE TABLE task_alarms (id INTEGER PRIMARY KEY, care_task_id INTEGER, due TEXT, status TEXT DEFAULT 'outstanding');
INSERT INTO task_alarms (id, care_task_id, due) VALUES
  (701, 601, date('now','localtime')), (702, 602, date('now','localtime')), (703, 602, date('now','localtime','+3 day')),
  (704, 603, date('now','localtime')), (705, 604, date('now','localtime'));
INSERT INTO task_alarms VALUES (700, 602, date('now','localtime','-3 day'), 'actioned');
CREATE TABLE task_reviews (id INTEGER PRIMARY KEY, care_task_id INTEGER, alarm_id INTEGER, review_of INTEGER, status TEXT,
  delay INTEGER, note TEXT, user TEXT, dt TEXT);
INSERT INTO task_reviews VALUES (801, 602, 700, 0, 'actioned', 1, 'Dressing changed, wound healing', 'John Carer',
  datetime('now','localtime','-3 day','start of day','+9 hours','+10 minutes'));


-- == care notes, service users, body map and assessments ==
-- Evaluations (care-note forms). date_editable '0' fixes the note time to now; comments '1' offers
-- "Save with Comments"; clear_choices / clear_text '1' start the form without the last answers;
-- is_plan 1 is a care-plan button in carepage2 (a short row in HCAndroidEvaluations).
CREATE TABLE evaluations (id INTEGER PRIMARY KEY, name TEXT, date_editable TEXT, comments TEXT, clear_choices TEXT,
  clear_text TEXT, is_plan INTEGER DEFAULT 0, ord INTEGER);
INSERT INTO evaluations VALUES (7, 'Personal Care', '1', '1', '0', '0', 0, 1), (8, 'Medication', '0', '0', '0', '1', 0, 2),
  (9, 'Mobility/Falls', '1', '0', '0', '0', 1, 3);
-- Questions of an evaluation (dropdown 1 = choice, 0 = free text) and their choices; alarm 1 shows with
-- a trailing '*', relevant 1 asks for a note.
CREATE TABLE evaluation_items (id INTEGER PRIMARY KEY, evaluation_id INTEGER, description TEXT, dropdown INTEGER, ord INTEGER);
INSERT INTO evaluation_items VALUES (101, 7, 'Mood', 1, 1), (102, 7, 'Washing', 1, 2), (103, 7, 'Notes', 0, 3),
  (111, 8, 'Medication taken', 1, 1), (112, 8, 'Notes', 0, 2);
CREATE TABLE evaluation_options (id INTEGER PRIMARY KEY, item_id INTEGER, description TEXT, alarm INTEGER DEFAULT 0,
  relevant INTEGER DEFAULT 0);
INSERT INTO evaluation_options (item_id, description, alarm, relevant) VALUES (101, 'Happy', 0, 0), (101, 'Content', 0, 0),
  (101, 'Low', 1, 1), (101, 'Distressed', 1, 1), (102, 'Independent', 0, 0), (102, 'Assisted', 0, 0), (102, 'Refused', 1, 0),
  (111, 'Yes', 0, 0), (111, 'No', 1, 0);
-- The care filter: items a client does not use (use 0). No row = in use.
CREATE TABLE client_item_filter (client_id INTEGER, item_id INTEGER, use INTEGER, PRIMARY KEY (client_id, item_id));
-- Care notes saved (HCAndroidSaveEvalCommentDate): note_time is the time chosen, entry_time the device
-- clock, both 'yyyy-MM-dd HH:mm:ss'; one answer a question, as sent (alarmed answers end '*').
CREATE TABLE care_notes (id INTEGER PRIMARY KEY, client_id INTEGER, evaluation_id INTEGER, evaluation TEXT, staff TEXT,
  note_time TEXT, entry_time TEXT, plan_id INTEGER, comment TEXT);
CREATE TABLE care_note_answers (note_id INTEGER, item_id INTEGER, description TEXT, answer TEXT, note TEXT);
INSERT INTO care_notes VALUES
  (1, 101, 7, 'Personal Care', 'Jane Helper', datetime(date('now','localtime','-1 day'), '+9 hours', '+5 minutes'),
   datetime(date('now','localtime','-1 day'), '+9 hours', '+6 minutes'), 55, 'Had a good night'),
  (2, 101, 8, 'Medication', 'Jane Helper', datetime(date('now','localtime','-3 day'), '+9 hours', '+10 minutes'),
   datetime(date('now','localtime','-3 day'), '+9 hours', '+10 minutes'), 0, '');
INSERT INTO care_note_answers VALUES (1, 101, 'Mood', 'Content', ''), (1, 102, 'Washing', 'Assisted', ''),
  (1, 103, 'Notes', 'Slept well', ''), (2, 111, 'Medication taken', 'Yes', ''), (2, 112, 'Notes', '', '');
-- Care plans of a client by problem (an evaluation name): need, goal, action, status ('0' = inactive),
-- the area shown in the first column and the review shown after the title.
CREATE TABLE care_plans (id INTEGER PRIMARY KEY, client_id INTEGER, problem TEXT, need TEXT, goal TEXT, action TEXT,
  status TEXT, area TEXT, review TEXT);
INSERT INTO care_plans VALUES
  (55, 101, 'Personal Care', 'Needs help washing', 'Independent washing', 'Prompt and assist daily', '1', 'Personal care', 'Review ' || strftime('%d/%m/%Y', 'now', 'localtime', '+30 day')),
  (56, 101, 'Mobility/Falls', 'Unsteady when standing', 'No falls', 'Walking frame within reach', '1', 'Mobility', 'Review ' || strftime('%d/%m/%Y', 'now', 'localtime', '+60 day')),
  (57, 101, 'Mobility/Falls', 'Fell in the bathroom last year', 'Safe bathing', 'Use the bath seat', '1', 'Falls', 'Review ' || strftime('%d/%m/%Y', 'now', 'localtime', '+60 day')),
  (58, 102, 'Mobility/Falls', 'Cannot stand unaided', 'Safe transfers', 'Two carers and the hoist', '1', 'Mobility', 'Review ' || strftime('%d/%m/%Y', 'now', 'localtime', '+45 day'));
CREATE TABLE care_plan_labels (ord INTEGER PRIMARY KEY, label TEXT);
INSERT INTO care_plan_labels VALUES (1, 'Problem'), (2, 'Need'), (3, 'Goal'), (4, 'Action');

-- Life story: topics, their questions by section (type '1000' = a picture, read-only) and each client's
-- answers (for a picture: base64 image), with who answered and when ('yyyy-MM-dd HH:mm:ss').
CREATE TABLE life_story_topics (id INTEGER PRIMARY KEY, description TEXT);
INSERT INTO life_story_topics VALUES (1, 'Childhood'), (2, 'Work'), (3, 'Photos');
CREATE TABLE life_story_questions (id INTEGER PRIMARY KEY, topic_id INTEGER, section TEXT, type TEXT, question TEXT, ord INTEGER);
INSERT INTO life_story_questions VALUES (11, 1, 'Early years', '1', 'Where were you born?', 1),
  (12, 1, 'Early years', '1', 'Brothers and sisters', 2), (13, 1, 'School', '1', 'Favourite subject', 3),
  (21, 2, 'Working life', '1', 'First job', 1), (22, 2, 'Working life', '1', 'Proudest achievement', 2),
  (31, 3, 'Family photos', '1000', 'Wedding day', 1);
CREATE TABLE life_story_answers (client_id INTEGER, question_id INTEGER, answer TEXT, user TEXT, updated TEXT,
  PRIMARY KEY (client_id, question_id));
INSERT INTO life_story_answers VALUES (101, 11, 'Leeds', 'Jane Helper', datetime(date('now','localtime','-10 day'), '+10 hours')),
  (101, 31, 'iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==', 'Jane Helper',
   datetime(date('now','localtime','-10 day'), '+10 hours'));

-- Body map: the 40 regions in the order the page draws them (position 0-39), observations on a client's
-- region and comments on an observation.
CREATE TABLE body_map_areas (id INTEGER PRIMARY KEY, name TEXT, position INTEGER);
INSERT INTO body_map_areas (position, name) VALUES (0, 'Head (front)'), (1, 'Right forearm (front)'), (2, 'Chest'),
  (3, 'Left forearm (front)'), (4, 'Right hand (front)'), (5, 'Abdomen'), (6, 'Left hand (front)'), (7, 'Right shin'),
  (8, 'Left shin'), (9, 'Right foot (front)'), (10, 'Left foot (front)'), (11, 'Head (back)'), (12, 'Right forearm (back)'),
  (13, 'Back'), (14, 'Left forearm (back)'), (15, 'Right hand (back)'), (16, 'Buttocks'), (17, 'Left hand (back)'),
  (18, 'Right calf'), (19, 'Left calf'), (20, 'Right heel'), (21, 'Left heel'), (22, 'Neck (front)'),
  (23, 'Right upper arm (front)'), (24, 'Right wrist (front)'), (25, 'Left upper arm (front)'), (26, 'Left wrist (front)'),
  (27, 'Right thigh (front)'), (28, 'Right ankle (front)'), (29, 'Left thigh (front)'), (30, 'Left ankle (front)'),
  (31, 'Neck (back)'), (32, 'Right upper arm (back)'), (33, 'Right wrist (back)'), (34, 'Left upper arm (back)'),
  (35, 'Left wrist (back)'), (36, 'Right thigh (back)'), (37, 'Right ankle (back)'), (38, 'Left thigh (back)'),
  (39, 'Left ankle (back)');
CREATE TABLE body_map_notes (id INTEGER PRIMARY KEY, client_id INTEGER, area_id INTEGER, text TEXT, idx INTEGER, user TEXT,
  created TEXT);
INSERT INTO body_map_notes VALUES (501, 101, 2, 'Bruise 3cm', 1, 'Jane Helper', datetime(date('now','localtime','-2 day'), '+9 hours')),
  (502, 102, 14, 'Red mark on lower back', 1, 'John Carer', datetime(date('now','localtime','-1 day'), '+10 hours'));
CREATE TABLE body_map_comments (id INTEGER PRIMARY KEY, note_id INTEGER, text TEXT, user TEXT, at TEXT);
INSERT INTO body_map_comments (note_id, text, user, at) VALUES
  (501, 'Cream applied', 'Jane Helper', datetime(date('now','localtime','-2 day'), '+9 hours', '+7 minutes')),
  (502, 'District nurse informed', 'John Carer', datetime(date('now','localtime','-1 day'), '+10 hours', '+5 minutes'));

-- Risk (kind 0) and health (kind 1) assessments, their sections (one tab each; lines are
-- 'Item,=Choice Colour;Choice Colour' joined by LF; has_comments 1 gives a comment box per item), each
-- client's saved record with its items, the wording of a client's risk assessment and its 4 headings.
CREATE TABLE assessments (id INTEGER PRIMARY KEY, name TEXT, kind INTEGER);
INSERT INTO assessments VALUES (21, 'Falls', 0), (22, 'Moving and Handling', 0), (31, 'Nutrition', 1), (32, 'Skin Integrity', 1);
CREATE TABLE assessment_sections (id INTEGER PRIMARY KEY, assessment_id INTEGER, title TEXT, lines TEXT, has_comments INTEGER, ord INTEGER);
INSERT INTO assessment_sections VALUES
  (5, 21, 'Environment', 'Floor hazards,=Low Green;Medium Orange;High Red' || char(10) || 'Lighting,=Adequate Green;Poor Red', 1, 1),
  (6, 21, 'Person', 'History of falls,=None Green;One Orange;Several Red' || char(10) || 'Walking aid,=Frame', 0, 2),
  (7, 22, 'Transfers', 'Bed to chair,=Independent Green;One carer Orange;Two carers Red' || char(10) || 'Hoist needed,=No Green;Yes Red', 0, 1),
  (8, 31, 'Diet', 'Appetite,=Good Green;Poor Red' || char(10) || 'Weight change,=Stable Green;Loss Orange;Gain Orange', 1, 1),
  (9, 31, 'Fluids', 'Fluid intake,=Good Green;Poor Red', 0, 2),
  (10, 32, 'Skin', 'Pressure areas,=Intact Green;Red Orange;Broken Red', 1, 1);
CREATE TABLE assessment_records (client_id INTEGER, assessment_id INTEGER, card_name TEXT, staff TEXT, date TEXT, comment TEXT,
  PRIMARY KEY (client_id, assessment_id));
CREATE TABLE assessment_record_items (client_id INTEGER, assessment_id INTEGER, section_id INTEGER, item TEXT, score TEXT, comment TEXT);
INSERT INTO assessment_records VALUES (101, 21, 'Falls', 'Jane Helper', datetime(date('now','localtime','-5 day'), '+11 hours'), 'Reviewed with family');
INSERT INTO assessment_record_items VALUES (101, 21, 5, 'Floor hazards', 'Medium', 'Rug in hall'), (101, 21, 5, 'Lighting', 'Adequate', '');
CREATE TABLE assessment_wording (client_id INTEGER, problem TEXT, ord INTEGER, text TEXT);
INSERT INTO assessment_wording VALUES (101, 'Falls', 1, 'Trips on the hall rug and the step to the kitchen'),
  (101, 'Falls', 2, 'Mary, and carers helping her walk'), (101, 'Falls', 3, 'Walking frame; night light in the hall'),
  (101, 'Falls', 4, 'Ask the family to remove the hall rug'),
  (102, 'Falls', 1, 'Cannot stand unaided'), (102, 'Falls', 2, 'Albert and both carers'), (102, 'Falls', 3, 'Hoist and two carers'),
  (102, 'Falls', 4, 'Review the hoist sling in May');
CREATE TABLE assessment_labels (ord INTEGER PRIMARY KEY, label TEXT);
INSERT INTO assessment_labels VALUES (1, 'Hazard'), (2, 'Who is at risk'), (3, 'Existing controls'), (4, 'Further action');

-- == manager rota and summary ==
-- Absence types: category is the TYPE the rota shows (Absence, Unavailability or another, e.g. Training);
-- colour is a signed ARGB int.
CREATE TABLE absence_types (description TEXT PRIMARY KEY, category TEXT, colour INTEGER);
INSERT INTO absence_types VALUES ('Holiday', 'Absence', -5383962), ('Sickness', 'Absence', -2354116),
  ('Training', 'Training', -6632142), ('Unavailable', 'Unavailability', -8355712);
-- Funders of a client's care (FUNDERS), clients the carer must not visit (CANT), and times a client is away.
CREATE TABLE funders (id INTEGER PRIMARY KEY, description TEXT);
INSERT INTO funders VALUES (1, 'Council'), (2, 'Private');
CREATE TABLE client_funders (client_id INTEGER, funder_id INTEGER);
INSERT INTO client_funders VALUES (101, 1), (102, 1), (102, 2), (103, 2);
CREATE TABLE exclusions (client_id INTEGER, employee_id INTEGER);
INSERT INTO exclusions VALUES (103, 10);
CREATE TABLE respites (id INTEGER PRIMARY KEY, client_id INTEGER, day TEXT, start_min INTEGER, end_min INTEGER,
  location TEXT, description TEXT);
INSERT INTO respites VALUES (1, 103, date('now','localtime','+1 day'), 540, 1020, 'Sunnyside Care Home', 'Respite');
-- The funder a one-off visit is charged to. An entry with end_min < start_min runs past midnight.
ALTER TABLE rota_entries ADD COLUMN funder TEXT DEFAULT '';
-- An overnight sit (22:00 to 08:00, two linked segments), and a seniors' tea call.
INSERT INTO contract_slots (id, client_id, description, start_min, duration, required, group_id, next_segment) VALUES
  (505, 101, 'Night sit', 1320, 120, 1, 1, 506), (506, 101, 'Night sit', 0, 480, 1, 1, 0),
  (507, 102, 'Tea call', 960, 30, 1, 3, 0);
-- Today: Jane over-allocated on Mary's lunch, an extra visit to Albert, the night sits either side of
-- midnight; Sam's tea call cancelled and his training. (Under: 503; unacceptable: 9006 by exclusion.)
INSERT INTO rota_entries (id, type, day, start_min, end_min, employee_id, client_id, contract_id, group_id, pay_rate, description) VALUES
  (9201, 'Call', date('now','localtime'), 720, 750, 8, 101, 502, 1, 'Standard', ''),
  (9202, 'Call', date('now','localtime'), 840, 870, 8, 102, 0, 1, 'Standard', ''),
  (9203, 'Call', date('now','localtime','-1 day'), 1320, 480, 8, 101, 505, 1, 'Night', ''),
  (9204, 'Call', date('now','localtime'), 1320, 480, 8, 101, 505, 1, 'Night', ''),
  (9205, 'Call', date('now','localtime'), 960, 990, 9, 102, 507, 3, 'Cancelled', ''),
  (9206, 'Training', date('now','localtime'), 1080, 1200, 9, 0, 0, 0, '', 'Training');
-- Jane's clockings at Mary's lunch call and across last night's sit.
INSERT INTO clockings (wandtime, wand_id, client_id, unit, direction, appid, rota_id, received) VALUES
  (datetime('now','localtime','start of day','-1 day','+1323 minutes'), 'QR101', '101', 'U8', 'In', 'seed', 9203, datetime('now','localtime')),
  (datetime('now','localtime','start of day','+478 minutes'), 'QR101', '101', 'U8', 'Out', 'seed', 9203, datetime('now','localtime')),
  (datetime('now','localtime','start of day','+718 minutes'), 'QR101', '101', 'U8', 'In', 'seed', 9201, datetime('now','localtime')),
  (datetime('now','localtime','start of day','+751 minutes'), 'QR101', '101', 'U8', 'Out', 'seed', 9201, datetime('now','localtime'));

-- == reports, call log and alarms ==
-- Call-log codes. The table and column names are those of the SQL the call-log page sends through GetSQLData.
CREATE TABLE TEMPLATE_60089 (DOC_ID INTEGER PRIMARY KEY, CallLogCodeDescription TEXT);
INSERT INTO TEMPLATE_60089 (CallLogCodeDescription) VALUES ('Complaint'), ('Compliment'), ('Missed call'),
  ('Late call'), ('Information');

-- Call-log entries (MultiInsertCallLog). occurred and logged are 'yyyy-MM-dd HH:mm:ss'; the names are
-- those the entry was logged with.
CREATE TABLE call_log (id INTEGER PRIMARY KEY, client_id INTEGER, client TEXT, staff_id INTEGER, staff TEXT,
  occurred TEXT, logged TEXT, note TEXT, actioned INTEGER, user TEXT, type TEXT);
INSERT INTO call_log (client_id, client, staff_id, staff, occurred, logged, note, actioned, user, type) VALUES
  (101, 'Mary Smith', 7, 'John Carer', datetime('now','localtime','-1 day','start of day','+9 hours','+40 minutes'),
   datetime('now','localtime','-1 day','start of day','+10 hours'), 'Carer arrived 40 minutes late', 1, 'manager', 'Late call'),
  (103, 'Edith Brown', 10, 'Pat South', datetime('now','localtime','-2 day','start of day','+17 hours'),
   datetime('now','localtime','-2 day','start of day','+18 hours'), 'Daughter phoned to thank the carer', 0, 'manager', 'Compliment');

-- Care alarms raised for a client (AndroidCareAlarmsWithArea); the area is the client's. from_time and
-- to_time are 'yyyy-MM-dd HH:mm'.
CREATE TABLE care_alarms (id INTEGER PRIMARY KEY, employee_id INTEGER, client_id INTEGER, description TEXT,
  status TEXT, action TEXT, from_time TEXT, to_time TEXT);
INSERT INTO care_alarms (employee_id, client_id, description, status, action, from_time, to_time) VALUES
  (7, 101, 'Mood - Low*', 'Open', 'Call family', strftime('%Y-%m-%d 09:00','now','localtime'), strftime('%Y-%m-%d 09:30','now','localtime')),
  (7, 102, 'Fluid intake - Poor*', 'Open', 'Inform GP', strftime('%Y-%m-%d 10:00','now','localtime','-1 day'), strftime('%Y-%m-%d 10:45','now','localtime','-1 day')),
  (10, 103, 'Skin - Red mark*', 'Closed', 'District nurse visited', strftime('%Y-%m-%d 17:00','now','localtime','-1 day'), strftime('%Y-%m-%d 17:30','now','localtime','-1 day'));
