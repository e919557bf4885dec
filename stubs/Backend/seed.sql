-- Seed of the stand-in content server: the schema as the app's queries read it, and content
-- in English and French for every screen of the app. measure has no active or is_payed column:
-- the app's AlterTable adds them after the download.
CREATE TABLE category (id INTEGER PRIMARY KEY, name TEXT, name_fr TEXT, description TEXT, description_fr TEXT,
  picture TEXT, md5 TEXT, parent INTEGER, rank INTEGER, active INTEGER, is_payed INTEGER, is_man INTEGER,
  is_woman INTEGER, is_children INTEGER, is_card INTEGER, tags TEXT, tags_fr TEXT);
CREATE TABLE measure (id INTEGER PRIMARY KEY, name TEXT, name_fr TEXT, description TEXT, description_fr TEXT,
  category INTEGER, rank INTEGER, enable INTEGER, enable_fr INTEGER, is_man INTEGER, is_woman INTEGER,
  is_children INTEGER, tags TEXT, tags_fr TEXT);
CREATE TABLE measureitem (id INTEGER PRIMARY KEY, measure INTEGER, type TEXT, data TEXT, data_fr TEXT,
  md5 TEXT, md5_fr TEXT, rank INTEGER);
CREATE TABLE reference (id INTEGER PRIMARY KEY, name TEXT, name_fr TEXT, description TEXT, description_fr TEXT);
CREATE TABLE category_references__reference_categories (category_references INTEGER, reference_categories INTEGER);
CREATE TABLE measure_references__reference_measures (measure_references INTEGER, reference_measures INTEGER);
CREATE TABLE longtext (label TEXT, data TEXT, data_fr TEXT);
CREATE TABLE version (revision INTEGER);

-- Roots for man, woman and child; Shoulder is paid, Elbow inactive; Lumbar spine is a card.
INSERT INTO category VALUES
 (1, 'Knee', 'Genou', 'Knee joint', 'Articulation du genou', 'knee.png', '516ea432dc57a9634467b6b12b39eb7f', NULL, 1, 1, 0, 1, 1, 0, 0, 'knee patella tibia', 'genou rotule tibia'),
 (2, 'Spine', 'Rachis', 'Vertebral column', 'Colonne vertébrale', 'spine.png', 'f809a7fcf6d953b3d6bde8d580659105', NULL, 2, 1, 0, 1, 1, 0, 0, 'spine vertebra', 'rachis vertebre'),
 (3, 'Pelvis', 'Bassin', 'Female pelvis', 'Bassin féminin', 'pelvis.png', 'd3d3f1854f7e0c7a49772f47df4cd46e', NULL, 3, 1, 0, 0, 1, 0, 0, 'pelvis', 'bassin'),
 (4, 'Hip', 'Hanche', 'Child hip', 'Hanche de l''enfant', 'hip.png', '78705bd22259eeef677910577e33181f', NULL, 4, 1, 0, 0, 0, 1, 0, 'hip dysplasia', 'hanche dysplasie'),
 (5, 'Shoulder', 'Épaule', 'Shoulder joint', 'Articulation de l''épaule', 'shoulder.png', '834adcef6f73ff2d61c2c470465885c6', NULL, 5, 1, 1, 1, 1, 0, 0, 'shoulder', 'epaule'),
 (6, 'Rotator cuff', 'Coiffe des rotateurs', 'Tendons', 'Tendons', 'cuff.png', 'a2b1292f1d22af67248103ddbf7a8969', 5, 1, 1, 0, 1, 1, 0, 0, 'rotator cuff shoulder', 'coiffe rotateurs epaule'),
 (7, 'Elbow', 'Coude', 'Elbow joint', 'Articulation du coude', 'elbow.png', '0d7031e97a62e4ac6d235c88c2d43943', NULL, 6, 0, 0, 1, 1, 0, 0, 'elbow', 'coude'),
 (8, 'Olecranon', 'Olécrane', 'Olecranon', 'Olécrane', 'olecranon.png', '28c35a6b9acd65ebd23c45708d2db536', 7, 1, 1, 0, 1, 1, 0, 0, 'olecranon elbow', 'olecrane coude'),
 (9, 'Cervical spine', 'Rachis cervical', 'Neck', 'Cou', 'cervical.png', '761edce03959901a83746637cd998bde', 2, 1, 1, 0, 1, 1, 0, 0, 'cervical spine neck', 'rachis cervical cou'),
 (10, 'Lumbar spine', 'Rachis lombaire', 'Lower back', 'Bas du dos', 'lumbar.png', 'b41dbf7eefc6c5134fda1b6d60581a55', 2, 2, 1, 0, 1, 1, 0, 1, 'lumbar spine', 'rachis lombaire'),
 (11, 'Vertebral body', 'Corps vertébral', 'Body', 'Corps', '', NULL, 10, 1, 1, 0, 1, 1, 0, 0, 'vertebral body', 'corps vertebral'),
 (12, 'Intervertebral disc', 'Disque intervertébral', 'Disc', 'Disque', '', NULL, 10, 2, 1, 0, 1, 1, 0, 0, 'disc', 'disque'),
 (13, 'Acetabulum', 'Acétabulum', 'Hip socket', 'Cotyle', 'acetabulum.png', '412f88e94815a7e4228ea0debf824d5a', 4, 1, 1, 0, 0, 0, 1, 0, 'acetabulum hip', 'acetabulum hanche');

-- Tibial slope is shown in English only.
INSERT INTO measure VALUES
 (1, 'Patellar height', 'Hauteur patellaire', 'Insall-Salvati index', 'Index d''Insall-Salvati', 1, 1, 1, 1, 1, 1, 0, 'patella height insall', 'rotule hauteur insall'),
 (2, 'Tibial slope', 'Pente tibiale', 'Posterior slope', 'Pente postérieure', 1, 2, 1, 0, 1, 1, 0, 'tibia slope', 'tibia pente'),
 (3, 'Cervical lordosis', 'Lordose cervicale', 'C2-C7 angle', 'Angle C2-C7', 9, 1, 1, 1, 1, 1, 0, 'cervical lordosis', 'lordose cervicale'),
 (4, 'Vertebral body height', 'Hauteur du corps vertébral', 'Anterior and posterior', 'Antérieure et postérieure', 11, 1, 1, 1, 1, 1, 0, 'vertebral height', 'vertebral hauteur'),
 (5, 'Disc height', 'Hauteur discale', 'L4-L5', 'L4-L5', 12, 1, 1, 1, 1, 1, 0, 'disc height', 'disque hauteur'),
 (6, 'Pelvic incidence', 'Incidence pelvienne', 'Sagittal balance', 'Équilibre sagittal', 3, 1, 1, 1, 0, 1, 0, 'pelvic incidence', 'incidence pelvienne'),
 (7, 'Acetabular index', 'Indice acétabulaire', 'Hip dysplasia', 'Dysplasie de hanche', 13, 1, 1, 1, 0, 0, 1, 'acetabular index hip', 'indice acetabulaire hanche'),
 (8, 'Acromiohumeral distance', 'Distance acromio-humérale', 'Subacromial space', 'Espace sous-acromial', 6, 1, 1, 1, 1, 1, 0, 'acromiohumeral shoulder', 'acromio epaule');

INSERT INTO measureitem VALUES
 (1, 1, 'TITRE', 'Definition', 'Définition', NULL, NULL, 1),
 (2, 1, 'TEXTE', '<p>Patellar tendon length over patellar length.</p><p>Normal: 0.8 to 1.2</p>', '<p>Longueur du tendon rotulien sur longueur de la rotule.</p><p>Normale : 0,8 à 1,2</p>', NULL, NULL, 2),
 (3, 1, 'VERBATIM', 'Insall-Salvati = TL / PL', 'Insall-Salvati = LT / LR', NULL, NULL, 3),
 (4, 1, 'IMAGE', 'patella.png', 'patella_fr.png', '7c7f4301e0d81bdbbb97db0a8a6c1ef8', 'ad5cdb53232e1220fd739a4172011002', 4),
 (5, 2, 'TEXTE', '<p>Normal: 7 to 10 degrees</p>', '<p>Normale : 7 à 10 degrés</p>', NULL, NULL, 1),
 (6, 3, 'TITRE', 'Cobb angle C2-C7', 'Angle de Cobb C2-C7', NULL, NULL, 1),
 (7, 3, 'IMAGE', 'lordosis.png', 'lordosis.png', 'fd67df06876a1aaad31befe0cab5b9b0', 'fd67df06876a1aaad31befe0cab5b9b0', 2),
 (8, 4, 'TEXTE', '<p>Anterior over posterior height</p>', '<p>Hauteur antérieure sur postérieure</p>', NULL, NULL, 1),
 (9, 5, 'TEXTE', '<p>Normal: 10 mm</p>', '<p>Normale : 10 mm</p>', NULL, NULL, 1),
 (10, 6, 'TEXTE', '<p>Normal: 53 degrees</p>', '<p>Normale : 53 degrés</p>', NULL, NULL, 1),
 (11, 7, 'TEXTE', '<p>Normal under 30 degrees</p>', '<p>Normal sous 30 degrés</p>', NULL, NULL, 1),
 (12, 8, 'TEXTE', '<p>Normal: 7 to 14 mm</p>', '<p>Normale : 7 à 14 mm</p>', NULL, NULL, 1);

-- Numbered lines are split into number and text; other lines stay whole.
INSERT INTO reference VALUES
 (1, 'Patella', 'Rotule', '1. Insall J, Salvati E. Patella position in the normal knee joint. Radiology 1971.' || char(10) || '2. Seil R. Patellar height. Knee 2000.' || char(10) || 'See also the tibial slope.',
  '1. Insall J, Salvati E. Position de la rotule. Radiology 1971.' || char(10) || '2. Seil R. Hauteur rotulienne. Knee 2000.' || char(10) || 'Voir aussi la pente tibiale.'),
 (2, 'Spine', 'Rachis', '1. Roussouly P. Sagittal alignment of the spine. Spine 2005.' || char(10) || '2. Le Huec JC. Pelvic parameters. Eur Spine J 2011.',
  '1. Roussouly P. Alignement sagittal du rachis. Spine 2005.' || char(10) || '2. Le Huec JC. Paramètres pelviens. Eur Spine J 2011.');
INSERT INTO category_references__reference_categories VALUES (2, 2);
INSERT INTO measure_references__reference_measures VALUES (1, 1);

INSERT INTO longtext VALUES
 ('about', '<p><b>Radiology Measurements</b></p><p>Normal values of radiological measurements.</p>', '<p><b>Radiology Measurements</b></p><p>Valeurs normales des mesures radiologiques.</p>'),
 ('about-us', '<p>A team of radiologists.</p>', '<p>Une équipe de radiologues.</p>'),
 ('cgu', '<p>The measurements are given for information only.</p>', '<p>Les mesures sont données à titre indicatif.</p>');

INSERT INTO version VALUES (1);
