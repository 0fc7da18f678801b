-- The kiosk's local database as the code of TerminalDbLayer expects it (dbVersion 42). A new kiosk's
-- file is made from this script on first start (Properties.Resources.terminaldb). The provider gives
-- a column's .NET type from its declared type, so BOOLEAN, DATETIME, DECIMAL, INTEGER and TEXT are
-- chosen for the casts and getters the code uses. Times are UTC text unless a comment says local.

-- ===== configuration / kiosk data =====
CREATE TABLE CONFIG (key TEXT PRIMARY KEY NOT NULL, value TEXT);             -- 'dbVersion', 'mapData' (base64)
INSERT INTO CONFIG (key, value) VALUES ('dbVersion', '42');
CREATE TABLE KIOSK_PROPERTIES (key TEXT PRIMARY KEY NOT NULL, value TEXT);   -- KioskPropertyKeys names, 'Encashmentor'
CREATE TABLE KIOSK_CONFIG (                                                  -- IDBSettingsConfig: history of settings
  kiosk_config_id INTEGER PRIMARY KEY AUTOINCREMENT,
  parameter_id    INTEGER NOT NULL,                                          -- KioskConfigParameters
  setting_value   TEXT,
  user_id         INTEGER,
  create_date     DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  sent_date       DATETIME);                                                 -- NULL: not sent yet
-- plain rowid table: Address.Id is stored as the ROWID
CREATE TABLE ADDRESSES (name TEXT, uri TEXT, reachable BOOLEAN, service_type INTEGER NOT NULL, dns_identity TEXT, priority INTEGER);

-- ===== events / devices / locks / traffic / statistics =====
CREATE TABLE EVENT_LOG (
  event_log_id INTEGER PRIMARY KEY AUTOINCREMENT,
  event_src_id INTEGER NOT NULL,                                             -- EventSource
  event_id     INTEGER NOT NULL,                                             -- EventCode
  time_occured DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now')),
  bin_data     TEXT,
  time_sent    DATETIME);
CREATE TABLE KIOSK_DEVICES (
  kiosk_dev_id    INTEGER PRIMARY KEY AUTOINCREMENT,
  dev_type_id     INTEGER NOT NULL,                                          -- DeviceType
  dev_model       TEXT NOT NULL DEFAULT '',
  dev_serial      TEXT NOT NULL DEFAULT '',
  dev_description TEXT NOT NULL DEFAULT '',
  time_installed  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  time_sent       DATETIME);
CREATE TABLE KIOSK_LOCKS (
  kiosk_lock_id    INTEGER PRIMARY KEY,
  kiosk_lock_value TEXT,
  serv_id          INTEGER,
  time_closed      DATETIME,
  need_send        INTEGER NOT NULL DEFAULT 1);
CREATE TABLE KIOSK_TRAFFIC (
  kiosk_traffic_id INTEGER PRIMARY KEY AUTOINCREMENT,
  period           DATETIME NOT NULL,
  value            INTEGER NOT NULL DEFAULT 0,                               -- bytes
  time_sent        DATETIME);
CREATE TABLE STATISTIC_TYPES (
  statistic_type_id   INTEGER PRIMARY KEY,
  statistic_type_name TEXT,
  group_period_type   INTEGER NOT NULL);                                       -- StatisticGroupPeriodType
CREATE TABLE KIOSK_STATISTICS (
  kiosk_statistic_id  INTEGER PRIMARY KEY AUTOINCREMENT,
  statistic_type_id   INTEGER NOT NULL,
  statistic_object_id INTEGER,
  accounting_date     DATETIME NOT NULL,                                     -- local, start of the group period
  statistic_value     DECIMAL(18,4) NOT NULL DEFAULT 0,
  statistic_count     INTEGER NOT NULL DEFAULT 1,
  need_to_send        BOOLEAN NOT NULL DEFAULT 1);
CREATE INDEX IX_KIOSK_STATISTICS ON KIOSK_STATISTICS (statistic_type_id, statistic_object_id, accounting_date);

-- ===== cash =====
CREATE TABLE CASSETTES (
  cass_id             INTEGER PRIMARY KEY,                                   -- terminal id in the high 32 bits
  capacity            INTEGER,
  time_installed      DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  time_removed        DATETIME,                                              -- local; NULL: still in the validator
  removed_by          INTEGER,
  time_installed_sent DATETIME,
  time_removed_sent   DATETIME);
CREATE TABLE BILLS (
  bill_id            INTEGER PRIMARY KEY AUTOINCREMENT,
  pay_id             INTEGER NOT NULL,                                       -- the parent payment if there is one
  cass_id            INTEGER NOT NULL DEFAULT 0,                             -- 0: no open cassette
  denomination       INTEGER NOT NULL,
  unsuccessful_tries INTEGER,
  fake               BOOLEAN NOT NULL DEFAULT 0);
CREATE INDEX IX_BILLS_PAY ON BILLS (pay_id);
CREATE INDEX IX_BILLS_CASS ON BILLS (cass_id);
CREATE TABLE BILL_ACCEPT_INFO (denomination INTEGER PRIMARY KEY, can_accept BOOLEAN);

-- ===== payments =====
CREATE TABLE PAYMENTS (
  pay_id         INTEGER PRIMARY KEY,
  parent_pay_id  INTEGER,
  cass_id        INTEGER,
  pay_method_id  INTEGER,                                                    -- PaymentMethod
  serv_id        INTEGER NOT NULL,
  properties     TEXT,
  cash_amount    DECIMAL(18,2),
  pay_amount     DECIMAL(18,2),
  comm_amount    DECIMAL(18,2),
  time_opened    DATETIME NOT NULL,
  time_closed    DATETIME,                                                   -- NULL: still open
  time_sent      DATETIME,
  status_code_id INTEGER,
  pay_desc       TEXT,
  ncp_id         INTEGER,
  comm_id        INTEGER,
  source_type    INTEGER,                                                    -- PaymentSource
  utm_tags       TEXT);
CREATE INDEX IX_PAYMENTS_PARENT ON PAYMENTS (parent_pay_id);
CREATE TABLE PAYMENTS_PARAMS (
  param_id    INTEGER PRIMARY KEY AUTOINCREMENT,
  pay_id      INTEGER NOT NULL,
  param_name  TEXT NOT NULL,                                                 -- 'PaymentCheck', 'DigitalSignature', History variables
  param_value TEXT);
CREATE INDEX IX_PAYMENTS_PARAMS ON PAYMENTS_PARAMS (pay_id, param_name);
CREATE TABLE PAYMENT_NOTIFICATION (
  notification_id   INTEGER PRIMARY KEY AUTOINCREMENT,
  pay_id            INTEGER NOT NULL,
  notification_type INTEGER NOT NULL,                                        -- NotificationType
  recipient         TEXT,
  time_sent         DATETIME);

-- ===== service catalogue =====
CREATE TABLE SERVICES (
  serv_id                INTEGER PRIMARY KEY,
  currency_id            INTEGER NOT NULL,
  group_id               INTEGER NOT NULL,
  prov_id                INTEGER NOT NULL,
  serv_name              TEXT,
  serv_descr             TEXT,
  pay_min                DECIMAL(18,2),
  pay_max                DECIMAL(18,2),
  check_template         TEXT,
  problem_check_template TEXT,
  online_validation      BOOLEAN NOT NULL DEFAULT 0,
  first_bill             INTEGER,
  activated              BOOLEAN NOT NULL DEFAULT 0,
  group_priority         INTEGER,                                            -- -2 hidden, -3 at the bottom
  button_id              INTEGER,                                            -- SERVICES_BUTTONS.button_id
  service_hash           TEXT,
  search_keys            TEXT,
  importance             INTEGER,
  integrity_data         BOOLEAN DEFAULT 'False');                           -- 'False' media not checked yet (listed as not valid, kept by a delete), 0 broken media (removed by a delete), 1 complete
CREATE INDEX IX_SERVICES_BUTTON ON SERVICES (button_id);
CREATE TABLE SERVICE_GROUPS (group_id INTEGER PRIMARY KEY, group_name TEXT, group_descr TEXT);
CREATE TABLE PROVIDERS (prov_id INTEGER PRIMARY KEY, prov_name TEXT, prov_descr TEXT);
CREATE TABLE CURRENCIES (currency_id INTEGER PRIMARY KEY, currency_name TEXT, currency_short_name TEXT);
CREATE TABLE COMMISSIONS_EX (
  comm_id       INTEGER PRIMARY KEY AUTOINCREMENT,
  serv_id       INTEGER NOT NULL,
  date_from     DATETIME, date_to DATETIME,
  time_from     DATETIME, time_to DATETIME,
  amount_from   DECIMAL(18,2), amount_to DECIMAL(18,2),
  comm_rate     DECIMAL(18,4), comm_sum DECIMAL(18,2),
  comm_min      DECIMAL(18,2), comm_max DECIMAL(18,2),
  round_left    BOOLEAN, round_right BOOLEAN,
  round_grain   DECIMAL(18,4),
  pay_method_id INTEGER NOT NULL DEFAULT 0);                                 -- PaymentMethod
CREATE INDEX IX_COMMISSIONS_SERV ON COMMISSIONS_EX (serv_id);
CREATE TABLE SERVICES_BUTTONS (
  button_id                  INTEGER PRIMARY KEY,
  group_id                   INTEGER,
  name                       TEXT,
  type_id                    INTEGER,                                        -- 1: a button of one service shows that service
  activated                  BOOLEAN,
  button_show_without_childs BOOLEAN,
  logo_image                 INTEGER,                                        -- MULTIMEDIA ids
  normal_image               INTEGER,
  hot_image                  INTEGER,
  univarsal_image            INTEGER,
  parent_button_id           INTEGER);
CREATE INDEX IX_BUTTONS_PARENT ON SERVICES_BUTTONS (parent_button_id);
CREATE TABLE SERVICE_PARAMS (
  serv_id              INTEGER NOT NULL,
  page_param_id        INTEGER,
  param_subitem        TEXT,
  parent_page_param_id INTEGER,
  page_param_type      INTEGER,                                              -- 3: number_value is a MULTIMEDIA id
  page_param_name      TEXT,                                                 -- e.g. 'ServiceIdentity'
  varchar_value        TEXT,
  number_value         NUMERIC);
CREATE INDEX IX_SERVICE_PARAMS ON SERVICE_PARAMS (serv_id);
CREATE TABLE SERVICE_RATES (service_id INTEGER PRIMARY KEY, payment_count INTEGER);   -- popularity, filled by the server
CREATE TABLE MULTIMEDIA (
  multimedia_id      INTEGER PRIMARY KEY,
  multimedia_type_id NUMERIC,
  multimedia_catalog TEXT,
  multimedia_md5     TEXT,
  multimedia_name    TEXT);
CREATE TABLE BANNERS (
  banner_id           INTEGER PRIMARY KEY,
  multimedia_id       INTEGER NOT NULL,
  reference_type      INTEGER,                                               -- ReferenceTypes
  reference_object_id INTEGER,
  banner_type         INTEGER,                                               -- BannerType
  show_mode           INTEGER);                                              -- BannerShowMode

-- ===== languages =====
CREATE TABLE LANGUAGES (lang_id INTEGER PRIMARY KEY, language TEXT NOT NULL);   -- English culture names
INSERT INTO LANGUAGES (lang_id, language) VALUES (1, 'Ukrainian'), (2, 'Russian'), (3, 'English');
CREATE TABLE LANGUAGES_DICTONARY (
  lang_id      INTEGER NOT NULL,
  lang_dict_id INTEGER NOT NULL,
  lang_serv_id INTEGER,                                                      -- NULL: a standard text, else a serv_id
  sub_item     TEXT,
  value        TEXT,                                                         -- "[Tag:..][Content:..][Text:..]"
  UNIQUE (lang_id, lang_dict_id, lang_serv_id));                             -- a service's text is replaced

-- ===== users / surveys =====
CREATE TABLE USERS (
  user_id               INTEGER PRIMARY KEY,
  user_name             TEXT,
  user_login            TEXT NOT NULL,
  user_pass_servicemenu TEXT NOT NULL,                                       -- MD5 hex
  user_mail             TEXT,
  user_group_profile_id INTEGER);
CREATE TABLE SURVEY_PROFILES (survey_profile_id INTEGER PRIMARY KEY, user_group_profile_id INTEGER, is_only_survey BOOLEAN);
CREATE TABLE SURVEY_PROFILE_QUESTIONS (
  survey_profile_id  INTEGER NOT NULL,
  survey_question_id INTEGER NOT NULL,
  PRIMARY KEY (survey_profile_id, survey_question_id));
CREATE TABLE SURVEY_QUESTIONS (
  survey_question_id INTEGER PRIMARY KEY,
  question_text      TEXT,
  answer_type        INTEGER,                                                -- AnswerTypeEnum
  answer_method      INTEGER);                                               -- AnswerMethodEnum
CREATE TABLE SURVEY_ANSWERS (
  survey_answer_id INTEGER PRIMARY KEY,
  question_id      INTEGER NOT NULL,
  answer_text      TEXT,
  normal_image_id  INTEGER,
  pressed_image_id INTEGER,
  sort_order       INTEGER,
  next_question_id INTEGER);
CREATE TABLE SURVEY_DATA (
  survey_data_id     INTEGER PRIMARY KEY AUTOINCREMENT,
  survey_answer_guid TEXT,                                                   -- one survey session
  survey_question_id INTEGER,
  survey_answer_id   INTEGER,
  answer_data        TEXT,
  user_id            INTEGER,
  answer_guid        TEXT UNIQUE,
  create_date        DATETIME,                                               -- local
  send_date          DATETIME);                                              -- local

-- ===== advertising / information boards =====
CREATE TABLE PLAYLIST (file_name TEXT NOT NULL);
CREATE TABLE BIGMIR_NEWS (news_category TEXT NOT NULL DEFAULT '', news_text TEXT NOT NULL DEFAULT '');
CREATE TABLE BIGMIR_WEATHER (
  date DATETIME NOT NULL, weather_type_id INTEGER, weather_type_descr TEXT NOT NULL DEFAULT '',
  city_name TEXT NOT NULL DEFAULT '', temp_night INTEGER, temp_day INTEGER);
CREATE TABLE BIGMIR_CURRENCY_RATES (
  date DATETIME NOT NULL, currency_id INTEGER, currency_short_name TEXT NOT NULL DEFAULT '',
  cash_buy DECIMAL(18,4) NOT NULL, cash_buy_dynamic DECIMAL(18,4) NOT NULL,
  cash_sale DECIMAL(18,4) NOT NULL, cash_sale_dynamic DECIMAL(18,4) NOT NULL,
  nbu DECIMAL(18,4) NOT NULL, nbu_dynamic DECIMAL(18,4) NOT NULL);

-- ===== request cache =====
CREATE TABLE CACHED_REQUESTS (
  cached_request_id INTEGER PRIMARY KEY AUTOINCREMENT,
  serv_id           INTEGER NOT NULL,
  request_type      TEXT,
  current_language  TEXT,
  key_vars          TEXT,                                                    -- ';'-separated property names
  key               TEXT,                                                    -- 'name=value;...'
  out_validate_args BLOB,                                                    -- serialised OutValidateArgs
  expiration_date   DATETIME);                                               -- local
CREATE INDEX IX_CACHED_REQUESTS ON CACHED_REQUESTS (serv_id, request_type, current_language);

-- ===== log4net AdoNetAppender =====
CREATE TABLE LOG (date DATETIME NOT NULL, thread TEXT, level TEXT, logger TEXT, message TEXT, exception TEXT);
