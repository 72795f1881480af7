-- Stand-in for the DotNetNuke 4 database: the tables the modules' SQL names (users,
-- userportals, roles, userroles) and those the stand-in needs, on PostgreSQL, with seed data.
-- citext keeps user names and searches case-insensitive, as SQL Server's default collation does.
CREATE EXTENSION IF NOT EXISTS citext;

-- T-SQL's string concatenation: RTRIM(lastname)+', '+RTRIM(firstname)
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

CREATE TABLE portals (
    portalid integer PRIMARY KEY,
    portalname text NOT NULL,
    administratorroleid integer NOT NULL,
    timezoneoffset integer NOT NULL
);

CREATE TABLE roles (
    roleid serial PRIMARY KEY,
    portalid integer NOT NULL REFERENCES portals,
    rolename text NOT NULL
);

CREATE TABLE users (
    userid serial PRIMARY KEY,
    username citext NOT NULL UNIQUE,
    firstname citext NOT NULL DEFAULT '',
    lastname citext NOT NULL DEFAULT '',
    displayname text NOT NULL DEFAULT '',
    email citext NOT NULL DEFAULT '',
    password text NOT NULL,
    approved boolean NOT NULL DEFAULT true
);

CREATE TABLE userportals (
    userid integer NOT NULL REFERENCES users ON DELETE CASCADE,
    portalid integer NOT NULL REFERENCES portals,
    PRIMARY KEY (userid, portalid)
);

CREATE TABLE userroles (
    userid integer NOT NULL REFERENCES users ON DELETE CASCADE,
    roleid integer NOT NULL REFERENCES roles ON DELETE CASCADE,
    expirydate timestamp,
    PRIMARY KEY (userid, roleid)
);

CREATE TABLE userprofile (
    userid integer NOT NULL REFERENCES users ON DELETE CASCADE,
    propertyname text NOT NULL,
    propertyvalue text NOT NULL,
    PRIMARY KEY (userid, propertyname)
);

CREATE TABLE tabmodulesettings (
    tabmoduleid integer NOT NULL,
    settingname text NOT NULL,
    settingvalue text NOT NULL,
    PRIMARY KEY (tabmoduleid, settingname)
);

-- Lists: countries, their regions (parentkey Country.XX) and time zones (value: offset in minutes).
CREATE TABLE lists (
    entryid serial PRIMARY KEY,
    listname text NOT NULL,
    value text NOT NULL,
    text text NOT NULL,
    parentkey text NOT NULL DEFAULT ''
);

INSERT INTO portals VALUES (0, 'Portal', 1, 60);
INSERT INTO roles (roleid, portalid, rolename) VALUES
    (1, 0, 'Administrators'), (2, 0, 'Registered Users'), (3, 0, 'Editors'), (13, 0, 'Translators');
SELECT setval('roles_roleid_seq', 13);

INSERT INTO users (username, firstname, lastname, displayname, email, password) VALUES
    ('admin', 'Ada', 'Admin', 'Admin Ada', 'admin@example.org', 'admin1'),
    ('jdoe', 'John', 'Doe', 'Doe John', 'jdoe@example.org', 'doe123'),
    ('msmith', 'Mary', 'Smith', 'Smith Mary', 'msmith@example.org', 'smith123'),
    ('pbrown', 'Peter', 'Brown', 'Brown Peter', 'pbrown@example.org', 'brown123'),
    ('agarcia', 'Anna', 'Garcia', 'Garcia Anna', 'agarcia@example.org', 'garcia123'),
    ('bmiller', 'Ben', 'Miller', 'Miller Ben', 'bmiller@example.org', 'miller123'),
    ('cwilson', 'Clara', 'Wilson', 'Wilson Clara', 'cwilson@example.org', 'wilson123'),
    ('dmoore', 'David', 'Moore', 'Moore David', 'dmoore@example.org', 'moore123'),
    ('etaylor', 'Emma', 'Taylor', 'Taylor Emma', 'etaylor@example.org', 'taylor123'),
    ('fanderson', 'Frank', 'Anderson', 'Anderson Frank', 'fanderson@example.org', 'anderson123'),
    ('gthomas', 'Grace', 'Thomas', 'Thomas Grace', 'gthomas@example.org', 'thomas123'),
    ('hjackson', 'Henry', 'Jackson', 'Jackson Henry', 'hjackson@example.org', 'jackson123'),
    ('ibaker', 'Irene', 'Baker', 'Baker Irene', 'ibaker@example.org', 'baker123'),
    ('kclark', 'Karl', 'Clark', 'Clark Karl', 'kclark@example.org', 'clark123'),
    ('lwright', 'Lena', 'Wright', 'Wright Lena', 'lwright@example.org', 'wright123');
INSERT INTO userportals SELECT userid, 0 FROM users;
INSERT INTO userroles (userid, roleid) VALUES (1, 1), (1, 2), (2, 2), (2, 3), (3, 2), (3, 13);
INSERT INTO userroles (userid, roleid) SELECT userid, 2 FROM users WHERE userid > 3;

INSERT INTO lists (listname, value, text, parentkey) VALUES
    ('Country', 'US', 'United States', ''),
    ('Country', 'DE', 'Germany', ''),
    ('Country', 'FR', 'France', ''),
    ('Region', 'CA', 'California', 'Country.US'),
    ('Region', 'NY', 'New York', 'Country.US'),
    ('Region', 'TX', 'Texas', 'Country.US'),
    ('Region', 'BY', 'Bayern', 'Country.DE'),
    ('Region', 'BE', 'Berlin', 'Country.DE'),
    ('TimeZone', '-480', '(GMT -8:00) Pacific Time', ''),
    ('TimeZone', '-420', '(GMT -7:00) Mountain Time', ''),
    ('TimeZone', '-360', '(GMT -6:00) Central Time', ''),
    ('TimeZone', '-300', '(GMT -5:00) Eastern Time', ''),
    ('TimeZone', '-180', '(GMT -3:00) Brasilia', ''),
    ('TimeZone', '-60', '(GMT -1:00) Azores', ''),
    ('TimeZone', '0', '(GMT) London, Lisbon', ''),
    ('TimeZone', '60', '(GMT +1:00) Berlin, Paris', ''),
    ('TimeZone', '120', '(GMT +2:00) Athens, Helsinki', ''),
    ('TimeZone', '180', '(GMT +3:00) Moscow', ''),
    ('TimeZone', '330', '(GMT +5:30) New Delhi', ''),
    ('TimeZone', '480', '(GMT +8:00) Beijing, Singapore', ''),
    ('TimeZone', '540', '(GMT +9:00) Tokyo', '');

INSERT INTO userprofile (userid, propertyname, propertyvalue) VALUES
    (2, 'PanelNo', '1001'), (2, 'OstWest', 'O'), (2, 'IMSRegion', 'Nord'), (2, 'UGK', 'A'), (2, 'RPMCode', 'R17'),
    (2, 'Street', '1 Main Street'), (2, 'Country', 'United States'), (2, 'Region', 'Texas'), (2, 'TimeZone', '-360'),
    (3, 'OstWest', 'W');
