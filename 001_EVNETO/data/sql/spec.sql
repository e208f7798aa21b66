-- Spec-holder DB: the property sets of pattern boxes (JSON in DATA).
CREATE TABLE SPEC_HOLDER (ID LONG NOT NULL, DATA TEXT NOT NULL, PRIMARY KEY (ID));
