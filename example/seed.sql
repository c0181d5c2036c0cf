-- Rows for firm 1 that the example's call of beneficiarytoclient lists: two clients, each with a
-- beneficiary account at DP IN300001 holding a scrip, one buy obligation and one pay-out.
INSERT INTO setupparameters VALUES ('1', 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31');
INSERT INTO settlementmaster VALUES ('1', 'NSE', 'N', 2024101, DATE '2024-06-03', DATE '2024-06-07');
INSERT INTO dpmaster VALUES ('1', 'IN300001', 'DP ONE');
INSERT INTO account VALUES ('1', 'C001', '2', 'HO', 'A'), ('1', 'C002', '2', 'HO', 'A');
INSERT INTO scrip VALUES ('1', 'S001', 'ALPHA INDUSTRIES LTD', 'ALPHA', 'Y', 'INE000A01011'), ('1', 'S002', 'BETA MOTORS LTD', 'BETA', 'Y', 'INE000B01012');
INSERT INTO benmaster VALUES ('1', 'B001', 'C001', 'IN300001'), ('1', 'B002', 'C002', 'IN300001');
INSERT INTO benholding VALUES ('1', 'B001', 'S001', 'INE000A01011', 100), ('1', 'B002', 'S002', 'INE000B01012', 50);
INSERT INTO client_holding VALUES ('1', '1', 'C001', 'S001', 60, 'A', DATE '2024-06-01'), ('1', '1', 'C002', 'S002', 40, 'A', DATE '2024-06-01');
INSERT INTO demat_holding VALUES ('1', 'B001', 'S001', 100, 'F', DATE '2024-06-01'), ('1', 'B002', 'S002', 50, 'F', DATE '2024-06-01');
INSERT INTO obligation VALUES ('1', 'NSE', 'N', 2024101, 'C001', 'S001', 'B', 10, 'O');
INSERT INTO trade_obligation VALUES ('1', 'C001', 'S001', 'CM', '2024101', 5, 0, 'B', DATE '2024-06-06', 'O');
INSERT INTO pledgedetail VALUES ('1', 'B001', 'S001', 10, 'P', DATE '2024-06-01');
